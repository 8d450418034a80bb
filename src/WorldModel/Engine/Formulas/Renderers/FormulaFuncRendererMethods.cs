/*
 * Holds the float functions that formulas can call, plus a table mapping FormulaFunction values to
 * the public static methods of the same name. The table is built by reflection on first access.
 * FormulaFuncRenderer compiles calls to these methods and uses PowFloat for "^". All random
 * results come from one shared Random instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WorldModel.Engine.Formulas.Language;

namespace WorldModel.Engine.Formulas.Renderers;

public static class FormulaFuncRendererMethods 
{
    public static Dictionary<FormulaFunction, MethodInfo> Functions {
        get {
            if(_functions == null) 
            {
                var formulaFunctionNames = typeof(FormulaFunction).GetEnumValues().Cast<FormulaFunction>().ToList();
                MethodInfo[] methods = typeof(FormulaFuncRendererMethods).GetMethods(BindingFlags.Public | BindingFlags.Static);
                // Every enum value gets an entry, and a value with no method of the same name maps
                // to null. Matching is case-sensitive and takes the first method found with that
                // name.
                _functions = formulaFunctionNames.ToDictionary(f => f, f => methods.FirstOrDefault(x => x.Name == f.ToString()));
                }
            return _functions;
        }
    }
    
    private static Dictionary<FormulaFunction, MethodInfo> _functions;

    /// <summary>
    /// Assigning a seeded instance makes PlusMinus, Chance and Rnd repeatable.
    /// </summary>
    public static Random Random = new Random();

    public static float Greater(float x, float y) => x > y ? x : y;
    public static float Lesser(float x, float y) => x < y ? x : y;
    public static float Positive(float x) => x < 0 ? 0 : x;
    /// <summary>
    /// PlusMinus(3) returns an integer from -3 to 3; zero, negative values and NaN return 0.
    /// </summary>
    public static float PlusMinus(float x) => CanBeInt(x + 1) && x > 0 ? (float)Random.Next(-(int)x, (int)x + 1) : 0;
    public static float Absolute(float x) => Math.Abs(x);
    /// <summary>
    /// Chance(4) is 1 about one time in four: Next(4) yields 0 to 3, and only 0 counts.
    /// </summary>
    public static float Chance(float x) => CanBeInt(x) && x > 0 ? (Random.Next((int)x) == 0 ? 1 : 0) : 0;
    /// <summary>
    /// Rnd(5) returns an integer from 0 to 5 inclusive.
    /// </summary>
    public static float Rnd(float x) => CanBeInt(x + 1) && x > 0 ? (float)Random.Next((int)x + 1) : 0;
    public static float Root(float x, float y) => (float)Math.Pow(x, 1f / y);
    /// <summary>
    /// Caps the value at the limit: Min(5, 3) is 3.
    /// </summary>
    public static float Min(float value, float limit) => value > limit ? limit : value;
    /// <summary>
    /// Raises the value to at least the limit: Max(1, 3) is 3.
    /// </summary>
    public static float Max(float value, float limit) => value < limit ? limit : value;
    public static float Range(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static float If(float condition, float then, float @else) => condition == 0 ? @else : then;
    public static float Average(float value1, float value2) => (value1 + value2) / 2;
    /// <summary>
    /// WeightedAverage(10, 20, 1, 3) is 10 × 0.25 + 20 × 0.75 = 17.5.
    /// </summary>
    public static float WeightedAverage(float value1, float value2, float weight1, float weight2) => (value1 * (weight1 / (weight1 + weight2))) + (value2 * (weight2 / (weight1 + weight2)));
    /// <summary>
    /// Proportion(10, 20, 0.25) is 10 + 10 × 0.25 = 12.5.
    /// </summary>
    public static float Proportion(float value1, float value2, float proportion) => value1 + ((value2 - value1) * proportion);
    public static float Round(float x) => (float)Math.Round(x);
    /// <summary>
    /// Trend(10, 20, 4) is (20 − 10) / 4 + 10 = 12.5.
    /// </summary>
    public static float Trend(float value1, float value2, float turns) => ((value2 - value1) / turns) + value1;

    public static float PowFloat(float x, float y) => (float)Math.Pow(x, y);

    /// <summary>
    /// Guards the int casts: infinity, NaN and values outside the int range make the random
    /// functions return 0.
    /// </summary>
    private static bool CanBeInt(float x) => !float.IsInfinity(x) && !float.IsNaN(x) && x >= int.MinValue && x <= int.MaxValue;
}
