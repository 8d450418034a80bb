/*
 * SpecialParameters holds a float array. GetSpecialParameterNames returns the
 * SpecialParameterIndex names in lowercase, ordered by numeric value from lowest.
 */
using System.Linq;
using WorldModel.Engine.Common;

namespace WorldModel.Engine.Formulas 
{
    public class SpecialParameters
    {
        public float[] Properties;
    }

    public static class SpecialParameterUtilities
    {
        public static string[] GetSpecialParameterNames() => 
            EnumExtensions.GetValues<SpecialParameterIndex>().OrderBy(x => (int)x).Select(x => x.ToString().ToLower()).ToArray();
    }
}
