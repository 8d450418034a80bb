/*
 * Attribute carrying the variable name by which GetFormulaParameterFromName finds a
 * FormulaParameter, ignoring case.
 */
using System;

namespace WorldModel.Engine.Formulas.Attributes
{
    public class FormulaParameterNameAttribute : Attribute
    {
        public FormulaParameterNameAttribute(string formulaName)
        {
            VariableName = formulaName;
        }

        public string VariableName { get; private set; }
    }
}
