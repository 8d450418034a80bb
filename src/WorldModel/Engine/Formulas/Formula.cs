/*
 * Formula holds a FormulaType and the root node that ToFunc compiles; FormulaSegment keeps source
 * text and a comment beside its Formula.
 */
using WorldModel.Engine.Formulas.Language;

namespace WorldModel.Engine.Formulas
{
    public class FormulaSegment 
    {
        public string Comment { get; set; }
        public string FormulaString { get; set; }

        public Formula Formula { get; set; }
    }

    public class Formula 
    {
        public FormulaType FormulaType;

        public FormulaNode RootNode;
    }
}
