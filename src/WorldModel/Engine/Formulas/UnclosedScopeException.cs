/*
 * Two FormulaCompilationException subtypes with fixed messages. Neither constructor sets a
 * position, so StartIndex and EndIndex stay 0 unless assigned afterwards.
 */
namespace WorldModel.Engine.Formulas 
{
    public class UnrecognizedFormulaExpressionException : FormulaCompilationException 
    {
        public UnrecognizedFormulaExpressionException() : base("Unrecognized expression in formula") { }

        public string String { get; set; }
    }

    public class UnclosedScopeException : FormulaCompilationException 
    {
        public UnclosedScopeException() : base("Unclosed parentheses") { }
    }
}
