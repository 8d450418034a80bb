/*
 * Turns formula text into a tree of FormulaNode objects rooted in a Formula. Compile runs a fixed
 * series of passes over one mutable node list: tokens become untyped nodes, whitespace and
 * comments are dropped, brackets are folded into Scope nodes, then numbers, parameter references,
 * function calls and operators are typed in that order, single-child scopes are collapsed, and any
 * node left untyped raises an error. Each pass recurses into child node lists, so it also works
 * inside brackets and arguments. GetCompilationError wraps Compile for validation, and
 * GetFormulaSegments splits text into commented pieces that are compiled one by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorldModel.Data;
using WorldModel.Engine.Common;
using WorldModel.Engine.Formulas.Attributes;
using WorldModel.Engine.Formulas.Language;
using WorldModel.Engine.Models;

namespace WorldModel.Engine.Formulas
{
    public class FormulaCompiler
    {
        /// <summary>
        /// Names that a cell property reference is matched against, ignoring case; the position of
        /// the match becomes the node's PropertyIndex.
        /// </summary>
        public string[] CellPropertyNames;

        /// <summary>
        /// Same role as CellPropertyNames, for parameters whose type is Population.
        /// </summary>
        public string[] PopulationPropertyNames;

        /// <summary>
        /// Property names for parameters of type SpecialParameters, fetched once in the
        /// constructor.
        /// </summary>
        public string[] SpecialPropertyNames;

        public FormulaParser Parser;

        /// <summary>
        /// Maps each binary operator token to the function node it becomes.
        /// OperatorFunctionTokenTypes is built from this dictionary's keys as it enumerates them,
        /// and IdentifyOperatorCalls folds operators in the order of that list, so that order
        /// decides which operators bind first.
        /// </summary>
        public static Dictionary<FormulaTokenType, FormulaFunction> OperatorFunctions = new Dictionary<FormulaTokenType, FormulaFunction>
        {
            {FormulaTokenType.Modulo, FormulaFunction.Modulo},
            {FormulaTokenType.Exponential, FormulaFunction.Exponential},
            {FormulaTokenType.Division, FormulaFunction.Division},
            {FormulaTokenType.Multiplication, FormulaFunction.Multiplication},
            {FormulaTokenType.Subtraction, FormulaFunction.Subtraction},
            {FormulaTokenType.Addition, FormulaFunction.Addition},
            {FormulaTokenType.Equals, FormulaFunction.Equals},
            {FormulaTokenType.NotEquals, FormulaFunction.NotEquals},
            {FormulaTokenType.IsGreaterThan, FormulaFunction.IsGreaterThan},
            {FormulaTokenType.IsLessThan, FormulaFunction.IsLessThan},
            {FormulaTokenType.IsGreaterThanOrEqualTo, FormulaFunction.IsGreaterThanOrEqualTo},
            {FormulaTokenType.IsLessThanOrEqualTo, FormulaFunction.IsLessThanOrEqualTo},
            {FormulaTokenType.And, FormulaFunction.And},
            {FormulaTokenType.Or, FormulaFunction.Or},
            {FormulaTokenType.ExclusiveOr, FormulaFunction.ExclusiveOr},
        };

        /// <summary>
        /// Computed once so every IdentifyOperatorCalls call walks the operators in the same order;
        /// an operator earlier in this list binds more tightly.
        /// </summary>
        private static List<FormulaTokenType> OperatorFunctionTokenTypes = OperatorFunctions.Select(x => x.Key).ToList();

        /// <summary>
        /// Filled by GetFormulaFunction on first use and shared by all compiler instances; its keys
        /// are lowercase.
        /// </summary>
        private static Dictionary<string, FormulaFunction> _formulaFunctionsByName;

        /// <summary>
        /// The two name arrays are kept by reference, so later changes to their contents affect
        /// name matching.
        /// </summary>
        public FormulaCompiler(string[] cellPropertyNames, string[] populationPropertyNames)
        {
            CellPropertyNames = cellPropertyNames;
            PopulationPropertyNames = populationPropertyNames;
            SpecialPropertyNames = SpecialParameterUtilities.GetSpecialParameterNames();
            Parser = FormulaLexicon.GetFormulaParser();
        }

        /// <summary>
        /// Returns null when the formula compiles, including when Compile returns null for empty
        /// text; otherwise returns the message of the exception that compilation threw. Callers can
        /// therefore validate input without handling exceptions.
        /// </summary>
        public string GetCompilationError(FormulaType type, string formula)
        {
            try
            {
                Compile(type, formula);
                return null;
            }
            catch(Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns null both for text without content and for text that reduces to no nodes. Throws
        /// when a token is unrecognized, when brackets do not balance, when a term cannot be
        /// identified, or when more than one node remains at the root.
        /// </summary>
        public Formula Compile(FormulaType type, string formula)
        {
            if(!formula.HasContent())
            {
                return null;
            }

            var tokens = Parser.Parse(formula);
            var invalidToken = tokens.FirstOrDefault(x => x.Type == FormulaTokenType.Unknown);
            if(invalidToken != null)
            {
                throw new UnrecognizedFormulaExpressionException
                {
                    String = invalidToken.StringValue,
                    StartIndex = invalidToken.StartIndex,
                    EndIndex = invalidToken.EndIndex
                };
            }

            // The pass order matters. Scopes must exist before function calls can find their
            // bracketed argument list. Parameter names are claimed before function names, so a
            // bare name matching a property of the first parameter is never read as a function.
            // Operators are folded last, so constants, parameters, calls and scopes already count
            // as single operands.
            var nodes = GetNodesFromTokens(tokens);
            RemoveIrrelevantNodes(nodes);
            ExpandScopeNodes(nodes);
            IdentifyConstantNodes(nodes);
            IdentifyParameterNodes(nodes, type);
            IdentifyFunctionCalls(nodes);
            IdentifyOperatorCalls(nodes);
            CollapseRedundantScopes(nodes);
            AssertNoUnknownNodes(nodes);

            // An empty list is possible here when the formula held only comments or whitespace.
            if(nodes.Count == 0)
            {
                return null;
            }
            // Several nodes left at the root mean adjacent terms that no operator joined, for
            // example "a b".
            if(nodes.Count > 1)
            {
                throw new FormulaCompilationException("Invalid formula at root level");
            }
            return new Formula
            {
                FormulaType = type,
                RootNode = nodes[0]
            };
        }

        /// <summary>
        /// Every node starts as type None; later passes set the type, and AssertNoUnknownNodes
        /// rejects any node still None.
        /// </summary>
        public List<FormulaNode> GetNodesFromTokens(List<FormulaToken> tokens)
        {
            return tokens.Select(x => new FormulaNode(FormulaNodeType.None, null)
            {
                Token = x,
                Type = FormulaNodeType.None
            }).ToList();
        }

        public void RemoveIrrelevantNodes(List<FormulaNode> nodes)
        {
            // Removing these first lets the later passes treat neighbouring list entries as
            // neighbouring terms.
            nodes.RemoveAll(x => x.Token.Type == FormulaTokenType.Comment || x.Token.Type == FormulaTokenType.Whitespace);
        }

        /// <summary>
        /// Marks each Number token as a Constant holding its value narrowed to float, at every
        /// depth of the tree.
        /// </summary>
        public void IdentifyConstantNodes(List<FormulaNode> nodes)
        {
            foreach(var node in nodes)
            {
                if(node.Token.Type == FormulaTokenType.Number)
                {
                    node.Type = FormulaNodeType.Constant;
                    node.Value = (float)node.Token.NumberValue;
                }
                IdentifyConstantNodes(node.ChildNodes);
            }
        }

        /// <summary>
        /// Recognises two forms of parameter reference. "object.property" (a Name, a
        /// PropertyDelimiter and a Name) looks up the object among the formula type's parameters
        /// and the property among the names for that parameter's type, both matched
        /// case-insensitively, and folds the three nodes into one. A bare name is tried only as a
        /// property of the first parameter; if it does not match, it stays None so
        /// IdentifyFunctionCalls can try it as a function name.
        /// </summary>
        public void IdentifyParameterNodes(List<FormulaNode> nodes, FormulaType formulaType)
        {
            var parameters = formulaType.GetFormulaParameters().ToList();
            for(int i = 0; i < nodes.Count; ++i)
            {
                var node = nodes[i];
                if(node.Type == FormulaNodeType.None && node.Token.Type == FormulaTokenType.Name)
                {
                    // node1 and node2 are the next two nodes, or null when the list ends first.
                    var node1 = i < nodes.Count - 1 ? nodes[i + 1] : null;
                    var node2 = i < nodes.Count - 2 ? nodes[i + 2] : null;
                    if(node1 != null && node2 != null && node1.Type == FormulaNodeType.None && node2.Type == FormulaNodeType.None && node1.Token.Type == FormulaTokenType.PropertyDelimiter && node2.Token.Type == FormulaTokenType.Name)
                    {
                        var parameterName = node.Token.StringValue;
                        var propertyName = node2.Token.StringValue;

                        var parameter = parameterName.GetFormulaParameterFromName();
                        // IndexOf gives -1 when the named parameter is not among this formula
                        // type's parameters, which leads to the error below.
                        var parameterObjectIndex = parameters.IndexOf(parameter);
                        var propertyObjectIndex = -1;
                        var parameterType = parameter.GetFormulaParameterType();

                        if(parameterType == typeof(Population))
                        {
                            propertyObjectIndex = PopulationPropertyNames.IndexOfMatch(x => x.ToLower() == propertyName.ToLower());
                        }
                        else if(parameterType == typeof(Cell))
                        {
                            propertyObjectIndex = CellPropertyNames.IndexOfMatch(x => x.ToLower() == propertyName.ToLower());
                        }
                        else if(parameterType == typeof(SpecialParameters))
                        {
                            propertyObjectIndex = SpecialPropertyNames.IndexOfMatch(x => x.ToLower() == propertyName.ToLower());
                        }

                        // Both indexes must resolve. For example, if the first name resolves to
                        // the parameter at position 1, of type Cell, and the second matches entry
                        // 3 of CellPropertyNames, the term becomes one Parameter node with
                        // ObjectIndex 1 and PropertyIndex 3.
                        if(parameterObjectIndex > -1 && propertyObjectIndex > -1)
                        {
                            node.Type = FormulaNodeType.Parameter;
                            node.ObjectIndex = parameterObjectIndex;
                            node.PropertyIndex = propertyObjectIndex;
                            // With the delimiter and property nodes removed, the loop's next step
                            // lands on the node after the folded term.
                            nodes.Remove(node1);
                            nodes.Remove(node2);
                        }
                        else
                        {
                            // The error message rebuilds the dotted term from the three token
                            // strings.
                            var term = node.Token.StringValue + node1.Token.StringValue + node2.Token.StringValue;
                            throw new Exception("Unknown term in formula - \"" + term + "\"");
                        }
                    }
                    else
                    {
                        var propertyName = node.Token.StringValue;

                        // The first parameter of the formula type is always used, so parameters[0]
                        // must exist for any bare name to be checked.
                        var parameterObjectIndex = 0;

                        var propertyObjectIndex = -1;
                        var parameterType = parameters[parameterObjectIndex].GetFormulaParameterType();

                        if(parameterType == typeof(Population))
                        {
                            propertyObjectIndex = PopulationPropertyNames.IndexOfMatch(x => x.ToLower() == propertyName.ToLower());
                        }
                        else if(parameterType == typeof(Cell))
                        {
                            propertyObjectIndex = CellPropertyNames.IndexOfMatch(x => x.ToLower() == propertyName.ToLower());
                        }
                        else if(parameterType == typeof(SpecialParameters))
                        {
                            propertyObjectIndex = SpecialPropertyNames.IndexOfMatch(x => x.ToLower() == propertyName.ToLower());
                        }

                        if(propertyObjectIndex > -1)
                        {
                            node.Type = FormulaNodeType.Parameter;
                            node.ObjectIndex = parameterObjectIndex;
                            node.PropertyIndex = propertyObjectIndex;
                        }
                    }
                }
                // Recursion reaches names inside brackets, since scopes were expanded before this
                // pass.
                IdentifyParameterNodes(node.ChildNodes, formulaType);
            }
        }

        /// <summary>
        /// Folds each outermost bracket pair into its opening-bracket node, which becomes a Scope
        /// whose children are the nodes between the brackets, expanded recursively; the closing
        /// bracket is dropped. For "(a (b))" the six nodes become one Scope holding a and a nested
        /// Scope holding b.
        /// </summary>
        public void ExpandScopeNodes(List<FormulaNode> nodes)
        {
            var scopeStart = -1;
            var scopeEnd = -1;
            var scopeDepth = 0;
            var isScopeStarted = false;
            for(var i = 0; i < nodes.Count; ++i)
            {
                if(nodes[i].Token.Type == FormulaTokenType.OpenScope)
                {
                    ++scopeDepth;
                    if(!isScopeStarted)
                    {
                        isScopeStarted = true;
                        scopeStart = i;
                    }
                }
                else if(nodes[i].Token.Type == FormulaTokenType.CloseScope)
                {
                    // An extra closing bracket is reported at once as an unclosed scope.
                    --scopeDepth;
                    if(scopeDepth < 0)
                    {
                        throw new FormulaCompilationException("Unclosed scope", nodes[i].Token);
                    }
                }

                // Depth returns to zero only at the bracket that closes the outermost open scope.
                if(isScopeStarted && scopeDepth == 0)
                {
                    scopeEnd = i;
                    // GetRange copies the inner nodes into a new list, which is expanded on its
                    // own before being attached.
                    var scopeChildren = nodes.GetRange(scopeStart + 1, scopeEnd - scopeStart - 1);
                    ExpandScopeNodes(scopeChildren);
                    var scopeNode = nodes[scopeStart];
                    scopeNode.Type = FormulaNodeType.Scope;
                    scopeNode.ChildNodes.AddRange(scopeChildren);
                    // Removes the inner nodes and the closing bracket, scopeEnd - scopeStart
                    // entries: for the example above, 5 entries from index 1, leaving only the
                    // Scope node.
                    nodes.RemoveRange(scopeStart + 1, scopeEnd - scopeStart);
                    // The loop's increment then resumes right after the new Scope node.
                    i = scopeStart;

                    scopeStart = -1;
                    scopeEnd = -1;
                    isScopeStarted = false;
                }
            }

            // Only a positive depth can remain here, since a negative one already threw; the error
            // spans from the unmatched opening bracket to the last node.
            if(scopeDepth != 0)
            {
                throw new FormulaCompilationException("Unclosed scope")
                {
                    StartIndex = nodes[scopeStart].Token.StartIndex,
                    EndIndex = nodes[nodes.Count - 1].Token.EndIndex
                };
            }
        }

        /// <summary>
        /// Turns a function name followed by a non-empty Scope into a Function node. The scope's
        /// children are split at each ParameterDelimiter, each piece is wrapped in its own Scope
        /// node as one argument, and the bracket scope itself is removed. For a call such as
        /// "name(a, b)" the result is a function node with two argument scopes holding a and b,
        /// which CollapseRedundantScopes later reduces to a and b themselves.
        /// </summary>
        public void IdentifyFunctionCalls(List<FormulaNode> nodes)
        {
            for(var i = 0; i < nodes.Count; ++i)
            {
                var node = nodes[i];
                if(node.Token.Type == FormulaTokenType.Name && node.Type == FormulaNodeType.None)
                {
                    var function = GetFormulaFunction(node.Token.StringValue);
                    if(function != FormulaFunction.None)
                    {
                        // A function name that is the last node has no argument list to take.
                        if(i >= nodes.Count - 1)
                        {
                            throw new FormulaCompilationException("Function call at " + node.Token.StartIndex + " must have parameters");
                        }
                        var node1 = nodes[i + 1];
                        if(node1.Type != FormulaNodeType.Scope || !node1.ChildNodes.Any())
                        {
                            throw new FormulaCompilationException("Function call at " + node.Token.StartIndex + " must have parameters");
                        }
                        var children = new List<FormulaNode>();
                        foreach(var chunk in node1.ChildNodes.Split(x => x.Token != null && x.Token.Type == FormulaTokenType.ParameterDelimiter))
                        {
                            // Each argument's Token is taken from its first node, so errors about
                            // that argument can report a position.
                            children.Add(new FormulaNode(FormulaNodeType.Scope, chunk)
                            {
                                Token = chunk[0].Token
                            });
                        }
                        node.Type = FormulaNodeType.Function;
                        node.Function = function;
                        node.ChildNodes.AddRange(children);
                        nodes.Remove(node1);
                    }
                }
                // Recursing into the new argument scopes finds calls nested inside arguments.
                IdentifyFunctionCalls(node.ChildNodes);
            }
        }

        /// <summary>
        /// Matches names case-insensitively. Keys are the FormulaFunctionNameAttribute name when
        /// the enum value has one and the enum value's own name otherwise, all lowercased; unknown
        /// names give FormulaFunction.None.
        /// </summary>
        private static FormulaFunction GetFormulaFunction(string name)
        {
            if(_formulaFunctionsByName == null)
            {
                _formulaFunctionsByName = EnumExtensions.GetValues<FormulaFunction>().ToDictionary(x => x.GetAttribute<FormulaFunctionNameAttribute>() != null ? x.GetAttribute<FormulaFunctionNameAttribute>().Name.ToLower() : x.ToString().ToLower());
            }
            if(!_formulaFunctionsByName.ContainsKey(name.ToLower()))
            {
                return FormulaFunction.None;
            }
            return _formulaFunctionsByName[name.ToLower()];
        }

        /// <summary>
        /// Folds binary operators into Function nodes with the left and right neighbours as
        /// children. It works one operator kind at a time in OperatorFunctionTokenTypes order and
        /// scans left to right, so equal operators group to the left: "a - b - c" becomes (a - b) -
        /// c. Only operator kinds present as untyped nodes in this list are visited.
        /// </summary>
        public void IdentifyOperatorCalls(List<FormulaNode> nodes)
        {
            foreach(var op in OperatorFunctionTokenTypes.Where(op => nodes.Any(node => node.Type == FormulaNodeType.None && node.Token.Type == op)).ToList())
            {
                var function = OperatorFunctions[op];
                for(var i = 0; i < nodes.Count; ++i)
                {
                    var node1 = i - 1 >= 0 ? nodes[i - 1] : null;
                    var node2 = nodes[i];
                    var node3 = i + 1 < nodes.Count ? nodes[i + 1] : null;

                    // A minus with no left neighbour, first in its list as in "-x" or "(-x)",
                    // becomes a one-child Negation.
                    if(op == FormulaTokenType.Subtraction && node1 == null && node2.Token.Type == op && node3 != null)
                    {
                        // special case for negation
                        node2.Type = FormulaNodeType.Function;
                        node2.Function = FormulaFunction.Negation;
                        node2.ChildNodes.Add(node3);
                        nodes.Remove(node3);
                    }
                    else if(node1 != null && node2.Token.Type == op && node3 != null)
                    {
                        node2.Type = FormulaNodeType.Function;
                        node2.Function = function;
                        node2.ChildNodes.Add(node1);
                        node2.ChildNodes.Add(node3);
                        nodes.Remove(node1);
                        nodes.Remove(node3);
                        // After the left operand is removed, the new node sits at i - 1. Stepping
                        // back makes the next iteration look at the token after it, so the new
                        // node can be the left operand of the next operator of the same kind.
                        --i;
                    }
                }
            }

            // Operands and scopes that now sit below the new nodes are processed recursively
            // afterwards.
            foreach(var node in nodes)
            {
                IdentifyOperatorCalls(node.ChildNodes);
            }
        }

        /// <summary>
        /// Replaces any Scope holding exactly one node with that node, repeating so "((x))" reduces
        /// to x, then recurses. Argument scopes created by IdentifyFunctionCalls collapse the same
        /// way.
        /// </summary>
        public void CollapseRedundantScopes(List<FormulaNode> nodes)
        {
            for(var i = 0; i < nodes.Count; ++i)
            {
                var node = nodes[i];
                while(node.Type == FormulaNodeType.Scope && node.ChildNodes.Count == 1)
                {
                    nodes.RemoveAt(i);
                    nodes.Insert(i, node.ChildNodes[0]);
                    node = nodes[i];
                }
                CollapseRedundantScopes(node.ChildNodes);
            }
        }

        /// <summary>
        /// Any node still of type None could not be identified by any pass and is reported with its
        /// token position, as is a scope still holding several nodes that no operator joined.
        /// </summary>
        public void AssertNoUnknownNodes(List<FormulaNode> nodes)
        {
            for(var i = 0; i < nodes.Count; ++i)
            {
                var node = nodes[i];
                if(node.Type == FormulaNodeType.None)
                {
                    throw new FormulaCompilationException("Unknown term \"" + node.Token.StringValue + "\" in formula", node.Token);
                }
                if(node.Type == FormulaNodeType.Scope && node.ChildNodes.Count > 1)
                {
                    throw new FormulaCompilationException("Invalid formula in scope at " + node.Token.StartIndex, node.Token);
                }
                AssertNoUnknownNodes(node.ChildNodes);
            }
        }

        /// <summary>
        /// Splits text into segments at '{', where each "{comment}" introduces the formula that
        /// follows it. For "{growth} a*2 {decay} -b" the result is (growth, "a*2") and (decay,
        /// "-b"). Text before the first brace becomes a segment with an empty comment.
        /// </summary>
        public List<FormulaSegment> GetFormulaSegments(FormulaType formulaType, string formulaString)
        {
            if(formulaString == null || formulaString.Trim() == "")
            {
                return new List<FormulaSegment>();
            }

            var segments = new List<FormulaSegment>();

            var segmentStrings = formulaString.Split('{').Select(x => x.Trim()).Where(x => x != null && x != "").ToList();
            for(var i = 0; i < segmentStrings.Count; ++i)
            {
                if(segmentStrings[i].Contains("}"))
                {
                    segments.Add(new FormulaSegment
                    {
                        Comment = segmentStrings[i].Split('}')[0].Trim(),
                        FormulaString = segmentStrings[i].Split('}')[1].Trim()
                    });
                }
                else
                {
                    segments.Add(new FormulaSegment
                    {
                        Comment = "",
                        FormulaString = segmentStrings[i].Trim()
                    });
                }
            }

            for(var i = 0; i < segments.Count; ++i)
            {
                // A segment that fails to compile keeps a null Formula instead of stopping the
                // others.
                try
                {
                    var str = segments[i].FormulaString.Trim();
                    // A dangling leading or trailing sign gets a zero operand so it parses as a
                    // binary operation: "-b" compiles as "0-b" and "a+" as "a+0".
                    if(str.StartsWith("+") || str.StartsWith("-"))
                    {
                        str = "0" + str;
                    }
                    if(str.EndsWith("+") || str.EndsWith("-"))
                    {
                        str = str + "0";
                    }
                    segments[i].Formula = Compile(formulaType, str);
                }
                catch(Exception)
                {
                }
            }

            return segments;
        }
    }
}
