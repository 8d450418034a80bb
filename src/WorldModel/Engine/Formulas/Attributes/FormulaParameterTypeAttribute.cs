/*
 * Attribute tying a Type to a FormulaParameter value; GetFormulaParameterType returns it.
 */
using System;

namespace WorldModel.Engine.Formulas.Attributes
{
    public class FormulaParameterTypeAttribute : Attribute 
    {
        public FormulaParameterTypeAttribute(Type type)
        {
            Type = type;
        }
       public Type Type { get; private set; }
    }
}
