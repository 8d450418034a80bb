/*
 * One node of a parsed formula tree. ToExpression reads Value for Constant nodes, ObjectIndex and
 * PropertyIndex for Parameter nodes, and Function with ChildNodes for Function nodes.
 */
using System.Collections.Generic;

namespace WorldModel.Engine.Formulas.Language
{
    public class FormulaNode
    {
        public FormulaToken Token;

        public List<FormulaNode> ChildNodes;
        
        public FormulaNodeType Type;

        public FormulaFunction Function;

        public int ObjectIndex;

        public int PropertyIndex;

        public float Value;

        public FormulaNode(FormulaNodeType type = FormulaNodeType.None, List<FormulaNode> childNodes = null) 
        {
            Type = type;
            ChildNodes = childNodes ?? new List<FormulaNode>();
        }

        /// <summary>
        /// Needs Token to be set.
        /// </summary>
        public override string ToString() => '"' + Token.StringValue + "\" (" + Type.ToString() + ')';
    }
}
