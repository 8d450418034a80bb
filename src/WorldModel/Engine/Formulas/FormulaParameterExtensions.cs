/*
 * Maps FormulaParameter values to and from their attribute data. Lookup by name goes through a
 * dictionary built once from every value except None. Types and parameter lists are read from
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorldModel.Engine.Common;
using WorldModel.Engine.Formulas.Attributes;

namespace WorldModel.Engine.Formulas
{
    public static class FormulaParameterExtensions 
    {
        private static Dictionary<string, FormulaParameter> FormulaParametersByName;

        public static FormulaParameter GetFormulaParameterFromName(this string name)
        {
            // Built on first use. Two values whose names match when case is ignored would make
            // ToDictionary throw.
            if(FormulaParametersByName == null)
                FormulaParametersByName = EnumExtensions.GetValues<FormulaParameter>()
                    .Where(x => x != FormulaParameter.None)
                    .ToDictionary(
                        x => x.GetAttribute<FormulaParameterNameAttribute>().VariableName.ToLower(),
                    x => x);

            // A null name is treated as empty, and any name with no match returns None. Matching
            // ignores case, so "Foo" and "foo" find the same value.
            if(!FormulaParametersByName.ContainsKey((name??"").ToLower())) 
            {
                return FormulaParameter.None;
            }

            return FormulaParametersByName[(name??"").ToLower()];
        }

        public static Type GetFormulaParameterType(this FormulaParameter parameter)
        {
            var attribute = parameter.GetAttribute<FormulaParameterTypeAttribute>();
            if(attribute == null)
                return null;
            return attribute.Type;
        }
    }

    public static class FormulaTypeExtensions 
    {
        /// <summary>
        /// The array keeps the order of the attribute's arguments.
        /// </summary>
        public static FormulaParameter[] GetFormulaParameters(this FormulaType formulaType) => formulaType.GetAttribute<FormulaParametersAttribute>().Parameters;
    }
}
