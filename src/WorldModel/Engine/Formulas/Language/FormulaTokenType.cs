/*
 * Lists the kinds of token that formula text can be split into: whitespace, names, numbers,
 * comment markers, scope and delimiter punctuation, and arithmetic, comparison and logical
 * operators.
 */
namespace WorldModel.Engine.Formulas.Language
{
    public enum FormulaTokenType
    {
        /// <summary>
        /// Unknown has value zero, so it is the value of any token type field that is never
        /// assigned.
        /// </summary>
        Unknown = 0,
        Whitespace = 1,
        Name = 2,
        Number = 3,
        OpenComment = 4,
        CloseComment = 5,
        Comment = 6,
        OpenScope = 7,
        CloseScope = 8,
        ParameterDelimiter = 9,
        PropertyDelimiter = 10,
        Addition = 11,
        Subtraction = 12,
        Multiplication = 13,
        Division = 14,
        Modulo = 15,
        Exponential = 16,
        Equals = 17,
        NotEquals = 18,
        IsGreaterThan = 19,
        IsLessThan = 20,
        IsGreaterThanOrEqualTo = 21,
        IsLessThanOrEqualTo = 22,
        And = 23,
        Or = 24,
        ExclusiveOr = 25
    }
}
