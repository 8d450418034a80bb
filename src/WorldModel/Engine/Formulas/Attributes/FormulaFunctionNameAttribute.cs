/*
 * Attribute that attaches a settable string name to the member it marks.
 */
using System;

namespace WorldModel.Engine.Formulas.Attributes
{
    public class FormulaFunctionNameAttribute : Attribute
    {
        public FormulaFunctionNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
