/*
 * Attribute listing the FormulaParameter values that a FormulaType takes; GetFormulaParameters
 * returns them in the order given.
 */
using System;

namespace WorldModel.Engine.Formulas.Attributes
{
    public class FormulaParametersAttribute : Attribute
    {
        public FormulaParametersAttribute(params FormulaParameter[] parameters)
        {
            Parameters = parameters;
        }

        public FormulaParameter[] Parameters { get; private set; }
    }
}
