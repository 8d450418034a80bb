/*
 * Defines the vocabulary of the formula language: fixed terms mapped to token types, plus the
 * character sets for names and numbers. GetFormulaParser hands all of these to a new
 * FormulaParser.
 */
using System.Collections.Generic;
using WorldModel.Engine.Formulas.Language;

namespace WorldModel.Engine.Formulas
{
    public static class FormulaLexicon
    {
        /// <summary>
        /// Builds a fresh parser on each call. The parser copies Terms into its own length-ordered
        /// dictionary, so later edits to Terms do not reach parsers already built, though the
        /// character arrays are shared.
        /// </summary>
        public static FormulaParser GetFormulaParser() => new FormulaParser(
            Terms, 
            AllowableStartNameCharacters, 
            AllowableRemainingNameCharacters, 
            AllowableNumberCharacters
        );

        /// <summary>
        /// Some terms are prefixes of others, as "&lt;" is of "&lt;=". The parser orders keys by
        /// length, longest first, so "&lt;=" wins. Word terms such as "and" count only when no name
        /// character follows them.
        /// </summary>
        public static Dictionary<string, FormulaTokenType> Terms = new Dictionary<string, FormulaTokenType>()
        {
            { " ", FormulaTokenType.Whitespace },
            { "\t", FormulaTokenType.Whitespace },
            { "\n", FormulaTokenType.Whitespace },

            { "{", FormulaTokenType.OpenComment },
            { "}", FormulaTokenType.CloseComment },

            { "(", FormulaTokenType.OpenScope },
            { ")", FormulaTokenType.CloseScope },

            { ",", FormulaTokenType.ParameterDelimiter },
            { ".", FormulaTokenType.PropertyDelimiter },

            { "+", FormulaTokenType.Addition },
            { "-", FormulaTokenType.Subtraction },
            { "*", FormulaTokenType.Multiplication },
            { "/", FormulaTokenType.Division },
            { "%", FormulaTokenType.Modulo },
            { "^", FormulaTokenType.Exponential },

            { "=",  FormulaTokenType.Equals },
            { "!=", FormulaTokenType.NotEquals },
            { ">",  FormulaTokenType.IsGreaterThan },
            { "<",  FormulaTokenType.IsLessThan },
            { "and", FormulaTokenType.And },
            { "or", FormulaTokenType.Or },
            { "xor", FormulaTokenType.ExclusiveOr },
            { "<=", FormulaTokenType.IsLessThanOrEqualTo },
            { ">=", FormulaTokenType.IsGreaterThanOrEqualTo }
        };

        /// <summary>
        /// Names start with an ASCII letter or underscore and may continue with ASCII digits; no
        /// other letters qualify.
        /// </summary>
        public static char[] AllowableStartNameCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz".ToCharArray();
        public static char[] AllowableRemainingNameCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz1234567890".ToCharArray();
        /// <summary>
        /// Digits and the dot form one run, so "1.2.3" is read whole and then fails to parse.
        /// </summary>
        public static char[] AllowableNumberCharacters = "0123456789.".ToCharArray();
    }
}
