/*
 * Kinds of formula node; None is the zero default.
 */
namespace WorldModel.Engine.Formulas.Language
{
    public enum FormulaNodeType
    {
        None,
        Constant,
        Function,
        Parameter,
        Scope
    }
}
