/*
 * Lists formula functions, operators included, with None as the zero default.
 */
using WorldModel.Engine.Formulas.Attributes;

namespace WorldModel.Engine.Formulas.Language
{
    public enum FormulaFunction
    {
        None,
        Addition,
        Subtraction,
        Multiplication,
        Division,
        Modulo,
        Exponential,
        Negation,
        Equals,
        NotEquals,
        IsGreaterThan,
        IsLessThan,
        IsGreaterThanOrEqualTo,
        IsLessThanOrEqualTo,
        And,
        Or,
        ExclusiveOr,
        Greater,
        Lesser,
        Positive,
        PlusMinus,
        Rnd,
        Absolute,
        Chance,
        Root,
        Min,
        Max,
        Range,
        If,

        /// <summary>
        /// Only Average and WeightedAverage carry a FormulaFunctionName attribute, giving the short
        /// names avg and wavg; the rest have none.
        /// </summary>
        [FormulaFunctionName("avg")]
        Average,

        [FormulaFunctionName("wavg")]
        WeightedAverage,

        Proportion,
        Round,
        Trend
    }
}
