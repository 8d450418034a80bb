/*
 * Exception for formula errors that can carry the character span of the offending text, given as
 * two indices or taken from a token's StartIndex and EndIndex.
 */
using System;
using WorldModel.Engine.Formulas.Language;

namespace WorldModel.Engine.Formulas
{
    public class FormulaCompilationException : Exception 
    {
        /// <summary>
        /// With only a message, StartIndex and EndIndex stay 0.
        /// </summary>
        public FormulaCompilationException(string message) : base(message) { }

        public FormulaCompilationException(string message, int startIndex, int endIndex) : this(message) 
        {
            StartIndex = startIndex;
            EndIndex = endIndex;
        }

        public FormulaCompilationException(string message, FormulaToken token) : this(message)
        {
            StartIndex = token.StartIndex;
            EndIndex = token.EndIndex;
        }


        public int StartIndex { get; set; }
        public int EndIndex { get; set; }

    }
}
