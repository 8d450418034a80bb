/*
 * Compiles a parsed formula tree into a Func<float[][], float> by walking its nodes recursively
 * with System.Linq.Expressions. Constants become float constants, and parameters become two-level
 * array reads from the single input p. Function nodes become operators, a conditional, or calls to
 * public static methods of FormulaFuncRendererMethods. Child counts are checked while the tree is
 * built, so malformed trees throw FormulaCompilationException inside ToFunc, not when the delegate
 * runs.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using WorldModel.Engine.Formulas.Language;

namespace WorldModel.Engine.Formulas.Renderers;

public static class FormulaFuncRenderer 
{
    /// <summary>
    /// Returns null for a null formula. ToExpression otherwise either returns an expression or
    /// throws, so other failures come out as exceptions.
    /// </summary>
    public static Func<float[][], float> ToFunc(this Formula formula) 
    {
        if(formula == null)
            return null;
        
        // At run time, a node with ObjectIndex 1 and PropertyIndex 3 reads p[1][3].
        var funcParameters = Expression.Parameter(typeof(float[][]), "p");

        var bodyExpression = formula.RootNode.ToExpression(funcParameters);
        if(bodyExpression == null) 
        {
            return null;
        }
        
        // The lambda is declared to return float. A root that yields bool, such as a bare
        // comparison, makes Lambda throw ArgumentException.
        return Expression.Lambda<Func<float[][], float>>(
            bodyExpression, 
            new ParameterExpression[] { funcParameters }
        ).Compile();

    }

    /// <summary>
    /// For Function nodes, the children are built first, so an error deep in a child is thrown
    /// before this node's own count check.
    /// </summary>
    public static Expression ToExpression(this FormulaNode node, ParameterExpression inputParameter) 
    {
        switch(node.Type) 
        {
            case FormulaNodeType.Constant:
                return Expression.Constant(node.Value, typeof(float));
            // The indices are constants fixed at compile time. An index out of range throws
            // IndexOutOfRangeException when the delegate runs.
            case FormulaNodeType.Parameter:
                return Expression.ArrayAccess(
                    Expression.ArrayAccess(inputParameter, Expression.Constant(node.ObjectIndex)), 
                    Expression.Constant(node.PropertyIndex));
            case FormulaNodeType.Function:
                var childExpressions = node.ChildNodes.Select(x => x.ToExpression(inputParameter)).ToList();
                switch(node.Function)
                {
                    case FormulaFunction.Addition:
                        // Each binary operator below needs exactly two children; any other count
                        // throws with the operator's name.
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("Add operator requires two parameters");
                        // Both operands must have the same type. Adding a float to a comparison's
                        // bool makes Expression.Add throw InvalidOperationException.
                        return Expression.Add(childExpressions[0], childExpressions[1]);
                    case FormulaFunction.Subtraction:
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("Subtract operator requires two parameters");
                        return Expression.Subtract(childExpressions[0], childExpressions[1]);
                    case FormulaFunction.Multiplication:
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("Multiple operator requires two parameters");
                        return Expression.Multiply(childExpressions[0], childExpressions[1]);
                    case FormulaFunction.Division:
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("Divide operator requires two parameters");
                        return Expression.Divide(childExpressions[0], childExpressions[1]);
                    case FormulaFunction.Negation:
                        if(childExpressions.Count != 1)
                            throw new FormulaCompilationException("Negatoin operator requires one parameters");
                        return Expression.Negate(childExpressions[0]);
                    case FormulaFunction.Modulo:
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("Modula operator requires two parameters");
                        // A float remainder keeps the sign of the dividend: -7 % 3 is -1.
                        return Expression.Modulo(childExpressions[0], childExpressions[1]);
                    case FormulaFunction.Exponential:
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("Power operator requires two parameters");
                        // Expression trees have no float power operator, so PowFloat supplies one:
                        // 2 ^ 3 calls PowFloat(2, 3) and yields 8.
                        return Expression.Power(childExpressions[0], childExpressions[1], typeof(FormulaFuncRendererMethods).GetMethod("PowFloat"));
                    case FormulaFunction.Equals:
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("Equals operator requires two parameters");
                        // Comparisons produce bool, so their results have to feed If, And, Or or
                        // ExclusiveOr rather than arithmetic or the final result.
                        return Expression.Equal(childExpressions[0], childExpressions[1]);
                    case FormulaFunction.NotEquals:
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("NotEquals operator requires two parameters");
                        return Expression.NotEqual(childExpressions[0], childExpressions[1]);
                    case FormulaFunction.IsGreaterThan:
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("IsGreaterThan operator requires two parameters");
                        return Expression.GreaterThan(childExpressions[0], childExpressions[1]);
                    case FormulaFunction.IsLessThan:
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("IsLessThan operator requires two parameters");
                        return Expression.LessThan(childExpressions[0], childExpressions[1]);
                    case FormulaFunction.IsGreaterThanOrEqualTo:
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("IsGreaterThanOrEqualTo operator requires two parameters");
                        return Expression.GreaterThanOrEqual(childExpressions[0], childExpressions[1]);
                    case FormulaFunction.IsLessThanOrEqualTo:
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("IsLessThanOrEqualTo operator requires two parameters");
                        return Expression.LessThanOrEqual(childExpressions[0], childExpressions[1]);
                    case FormulaFunction.And:
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("And operator requires two parameters");
                        // On bool operands this is the non-short-circuit &, so both sides are
                        // evaluated. Float operands make it throw.
                        return Expression.And(childExpressions[0], childExpressions[1]);
                    case FormulaFunction.Or:
                        if(childExpressions.Count != 2) 
                            throw new FormulaCompilationException("Or operator requires two parameters");
                        return Expression.Or(childExpressions[0], childExpressions[1]);
                    case FormulaFunction.ExclusiveOr:
                        if(childExpressions.Count != 2)
                            throw new FormulaCompilationException("ExclusiveOr operator requires two parameters");
                        return Expression.ExclusiveOr(childExpressions[0], childExpressions[1]);
                    // Built as a conditional, so only the chosen branch is evaluated. With two
                    // children, the else branch is 0: If(a > 1, 5) gives 0 when a is 1.
                    case FormulaFunction.If:
                        if(childExpressions.Count == 2) 
                        {
                            return Expression.Condition(Expression.Convert(childExpressions[0], typeof(bool)), childExpressions[1], Expression.Constant(0f), typeof(float));
                        }
                        else if(childExpressions.Count == 3)
                        {
                            return Expression.Condition(Expression.Convert(childExpressions[0], typeof(bool)), childExpressions[1], childExpressions[2], typeof(float));
                        }
                        else 
                        {
                            throw new FormulaCompilationException("[If] function requires two or three parameters");
                        }
                    // Any other function becomes a direct call to the FormulaFuncRendererMethods
                    // method of the same name; for example, Greater compiles to Greater(a, b).
                    default:
                        if(!FormulaFuncRendererMethods.Functions.ContainsKey(node.Function)) 
                            throw new FormulaCompilationException("Function " + node.Function.ToString() + " not implemented");
                        var function = FormulaFuncRendererMethods.Functions[node.Function];
                        // The child count must equal the method's parameter count. Range with two
                        // children reports "requires 3 parameters. (2 provided)".
                        if(function.GetParameters().Length != childExpressions.Count) 
                        {
                            throw new FormulaCompilationException("Function " + node.Function.ToString() + " requires " + function.GetParameters().Length + " parameters. (" + childExpressions.Count + " provided)");
                        }
                        // The methods take floats, so a child that yields bool makes
                        // Expression.Call throw ArgumentException.
                        return Expression.Call(function, childExpressions);
                }
            default:
                // Node types other than Constant, Parameter and Function, None included, end here.
                throw new FormulaCompilationException("Cannot compile formula node type " + node.Type + " to expression");
        }
    }
}
