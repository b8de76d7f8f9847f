/*
 * Reports variables that a loop changes and that a lambda or anonymous method created inside that
 * loop captures, when the function is stored somewhere outside the loop or started as a task or
 * thread. Loop visits push a DataState onto a chain held in _currentState and pop it again through
 * an AfterNodeVisit handler. Lambda visits check the captured identifiers against every loop state
 * on that chain. Findings gather in the state tree and are reported once the outermost loop has
 * been popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using CSharpExtensions = Microsoft.CodeAnalysis.CSharp.CSharpExtensions;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Loop visitors and lambda visitors share _currentState, so a lambda is only checked when the
    /// visitor reaches it while a loop state is still current.
    /// </summary>
    public class V3129CSharpRule : ISingleErrorCodeRule,
        IVisitSimpleLambdaExpressionRule,
        IVisitParenthesizedLambdaExpressionRule,
        IVisitAnonymousMethodExpressionRule,
        IVisitForStatementRule,
        IVisitForEachStatementRule,
        IVisitDoStatementRule,
        IVisitWhileStatementRule,
        IVisitForEachVariableStatementRule
    {
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => "V3129";

        public uint Level => 1;

        public uint CWEId => 0;

        /// <summary>
        /// Innermost loop state being visited; null outside any loop.
        /// </summary>
        private DataState _currentState;
        /// <summary>
        /// One node per visited loop: Owner links lead outward to the enclosing loops, and Childs
        /// link inward so the outermost state can collect every nested finding.
        /// </summary>
        private class DataState
        {
            public DataState Owner { get; set; }
            public SyntaxNode CycleBody { get; set; }
            /// <summary>
            /// Variables visible at the loop statement, minus foreach statements, as gathered in
            /// JoinCycle.
            /// </summary>
            public SyntaxNode[] Variables { get; set; }
            /// <summary>
            /// Captured identifiers flagged while this state was current.
            /// </summary>
            public List<IdentifierNameSyntax> Alerts { get; set; } = new List<IdentifierNameSyntax>();
            public List<DataState> Childs { get; set; } = new List<DataState>();

            /// <summary>
            /// Recursive union of this state's alerts and those of all nested loops, evaluated
            /// lazily on each enumeration.
            /// </summary>
            public IEnumerable<IdentifierNameSyntax> DescendantAlerts => Alerts.Concat(Childs.SelectMany(x => x.DescendantAlerts));
        }
        /// <summary>
        /// Runs for every anonymous function and checks its captured identifiers against each
        /// enclosing loop, innermost first, so a variable changed by an outer loop is also caught.
        /// </summary>
        private void JoinLambda(SemanticModelAdapter model, VisitInfo visitInfo, AnonymousFunctionExpressionSyntax node, AnalysisResults results)
        {
            // Outside any loop there is nothing to check.
            if (_currentState == null) return;
            var state = _currentState;
            do
            {
                // Only identifiers in the function body that resolve to a variable visible at the
                // loop being checked are candidates.
                foreach (var key in node.Body
                    .DescendantNodesAndSelf()
                    .OfType<IdentifierNameSyntax>()
                    .Where(x => state.Variables.Any(y => AreNodesSomeVariable(model, x, y))))
                {
                    // Both conditions are needed: the variable is changed in that loop outside
                    // this function, and the function escapes through a collection, field, event
                    // or task/thread start.
                    if (IsChangedVariable(model, state.CycleBody.Parent, node, key) && IsAddedToCollectionOrRunAsTask(model, visitInfo, node, key, state))
                    {
                        // Alerts always go to the innermost state, even when an outer loop
                        // matched; the same identifier can be added more than once, and the
                        // grouping and Distinct at report time absorb the duplicates.
                        _currentState.Alerts.Add(key);
                    }
                }
                state = state.Owner;
            }
            while (state != null);
        }
        /// <summary>
        /// Pushes a state for a loop whose body is the given statement, and registers the
        /// pop-and-report step on visitInfo's AfterNodeVisit.
        /// </summary>
        private void JoinCycle(SemanticModelAdapter model, VisitInfo visitInfo, SyntaxNode body, AnalysisResults results)
        {
            // Foreach statements are left out of the candidate variables, so a foreach iteration
            // variable is never flagged by this rule.
            var newState = new DataState()
            {
                Owner = _currentState,
                CycleBody = body,
                Variables = visitInfo.VisibleVariables
                    .Where(x => !x.IsKindEqual(SyntaxKind.ForEachStatement, SyntaxKind.ForEachVariableStatement))
                    .ToArray()
            };
            // Linking the child into its owner lets the outermost state see the nested loops'
            // alerts after they have been popped.
            _currentState?.Childs.Add(newState);
            // Lambdas visited before AfterNodeVisit fires see this state as current.
            _currentState = newState;

            visitInfo.AfterNodeVisit += (sender, e) =>
            {
                // Restores the enclosing loop, so states behave as a stack matching the nesting of
                // loops.
                _currentState = newState.Owner;
                var alerts = newState.DescendantAlerts;
                // Reporting waits until the outermost loop is done, so nested loops produce a
                // single report instead of one per level.
                if (_currentState == null && alerts.Any())
                {
                    foreach (var identifiers in alerts.GroupBy(x => x.GetNormalizedText()))
                    {
                        string message = string.Format(AnalyzerResources.V3129Message, identifiers.Key);
                        var lines = identifiers.Select(x => x.GetEndingLineNumber()).Distinct().OrderBy(x => x).Take(5);
                        results.AppendError(this, lines, message);
                    }
                }
            };
        }

        /// <summary>
        /// Decides whether two nodes denote the same variable, ignoring volatile reads and matching
        /// an identifier against a declarator.
        /// </summary>
        private bool AreNodesSomeVariable(SemanticModelAdapter model, SyntaxNode node1, SyntaxNode node2,
            bool ignoreArrayArgs = true)
        {
            var options = SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile | SyntaxNodeUtils.NodesComparrisonOptions.CompareIdentifierForVarDeclarator;
            // By default element-access arguments are ignored, so arr[0] and arr[k] count as the
            // same variable arr.
            if (ignoreArrayArgs)
                options |= SyntaxNodeUtils.NodesComparrisonOptions.IgnoreArguments;
            return SyntaxNodeUtils.AreNodesTheSameVariable(model, node1, node2, options);
        }

        /// <summary>
        /// Returns true if anything inside lowwer, outside upper, assigns to or
        /// increments/decrements the variable; lowwer is the loop statement itself, so a for
        /// incrementor such as i++ counts.
        /// </summary>
        private bool IsChangedVariable(SemanticModelAdapter model, SyntaxNode lowwer, SyntaxNode upper, IdentifierNameSyntax variable)
        {
            // Trivia is not descended into.
            var descendant = lowwer.DescendantNodesAndSelf(null, false);
            foreach(var node in descendant)
            {
                // Writes inside the examined function itself are skipped, as are nodes that
                // IsInLambda reports for the loop.
                if (!ReferenceEquals(upper, node) && !upper.Contains(node) && !node.IsInLambda(lowwer))
                {
                    IdentifierNameSyntax toChange = null;
                    // Any assignment kind counts, compound ones included, but only when the target
                    // is a bare identifier; writes such as x.y = 1 or arr[0] = 1 are not matched.
                    if (node is AssignmentExpressionSyntax assignment)
                    {
                        toChange = assignment.Left as IdentifierNameSyntax;
                    }
                    else if (node.IsKindEqual(SyntaxKind.PostIncrementExpression, SyntaxKind.PostDecrementExpression))
                    {
                        toChange = ((PostfixUnaryExpressionSyntax)node).Operand as IdentifierNameSyntax;
                    }
                    else if (node.IsKindEqual(SyntaxKind.PreIncrementExpression, SyntaxKind.PreDecrementExpression))
                    {
                        toChange = ((PrefixUnaryExpressionSyntax)node).Operand as IdentifierNameSyntax;
                    }

                    if (toChange != null && AreNodesSomeVariable(model, variable, toChange))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the function upward through its enclosing expressions, and through local
        /// variables it is stored in, until some use decides whether it escapes the loop.
        /// </summary>
        private bool IsAddedToCollectionOrRunAsTask(SemanticModelAdapter model, VisitInfo visitInfo, AnonymousFunctionExpressionSyntax lambda, IdentifierNameSyntax node, DataState state)
        {
            Func<SyntaxNode, bool> mainCalc = null;
            List<SyntaxNode> processedNodes = new List<SyntaxNode>();
            Func<SyntaxNode, bool> checkVar = null;
            // True when exp is a variable visible at the loop other than the captured one, i.e.
            // the receiving collection or delegate is declared outside the loop body.
            checkVar = exp =>
            {
                return state.Variables.Any(x => !AreNodesSomeVariable(model, x, node) && AreNodesSomeVariable(model, exp, x));
            };

            Func<ITypeSymbol, bool> checkArg = null;
            // Types that can hold or run code later: delegates, any type in a namespace starting
            // with System.Threading (Tasks included), types named Lazy or IEnumerable, and tuples
            // with at least one such type argument, checked recursively.
            checkArg = typeSmb =>
            {
                if (typeSmb != null)
                {
                    if (typeSmb.IsSubclassOf(model, typeof(Delegate)) || typeSmb.TypeKind == TypeKind.Delegate
                        || typeSmb.ContainingNamespace?.GetCachedSymbolString()?.StartsWith(typeof(Thread).Namespace, StringComparison.InvariantCulture) == true
                        || typeSmb.Name.Equals("Lazy", StringComparison.InvariantCulture)
                        || typeSmb.Name.Equals("IEnumerable", StringComparison.InvariantCulture)
                        || (typeSmb.IsSubclassOf(model, typeof(Tuple)) && typeSmb is INamedTypeSymbol namedSmb && namedSmb.TypeArguments.Any(x => checkArg(x))))
                    {
                        return true;
                    }
                }
                return false;
            };

            Func<SyntaxNode, SyntaxNode, bool> checkAssignment = null;
            // Scans the loop body in document order and takes the first identifier after baseNode
            // that names val, skipping identifiers that overlap already processed declarators or
            // assignments, then resumes the upward walk from that use.
            checkAssignment = (baseNode, val) =>
            {
                bool foundBase = false;
                foreach(var child in state.CycleBody.DescendantNodes())
                {
                    if (ReferenceEquals(baseNode, child))
                        foundBase = true;
                    else if (foundBase && child.Kind() == SyntaxKind.IdentifierName && !processedNodes.Any(z => ReferenceEquals(z, child) || z.Contains(child) || child.Contains(z))
                        && AreNodesSomeVariable(model, child, val))
                    {
                        // Reassigning the captured node changes what checkVar excludes and which
                        // dictionary argument is checked, so later checks refer to the new holder
                        // of the function rather than the original identifier.
                        node = (IdentifierNameSyntax)child;
                        return mainCalc(child);
                    }
                }
                return false;
            };

            // Classifies one ancestor: true or false ends the walk with that answer, and null
            // means keep climbing.
            Func<SyntaxNode, bool?> checkUsing =  x =>
            {
                // var f = () => i; only counts if f's type qualifies, and then f's next use
                // decides.
                if (x.IsKindEqual(SyntaxKind.VariableDeclarator))
                {
                    processedNodes.Add(x);
                    ExpressionSyntax expr = (x as VariableDeclaratorSyntax)?.Initializer?.Value;
                    return checkArg(model.GetTypeSymbol(expr)) && checkAssignment(x, x);
                }
                else if (x.IsKindEqual(SyntaxKind.ObjectCreationExpression))
                {
                    // A qualifying creation such as new Thread(() => ...) returns null and falls
                    // through, so the walk continues to the Start call or declarator above it.
                    if (!checkArg(model.GetTypeSymbol(x)))
                        return false;
                }
                else if (x.IsKindEqual(SyntaxKind.SimpleAssignmentExpression, SyntaxKind.AddAssignmentExpression))
                {
                    var assignment = (AssignmentExpressionSyntax)x;
                    // Despite its name, right holds the assignment target with casts and
                    // parentheses removed.
                    var right = assignment.Left.RetrieveExpression(WrappingExpressions.Cast | WrappingExpressions.CastAs | WrappingExpressions.Parenthesize);
                    var type = model.GetTypeSymbol(right);
                    if (type == null)
                        return false;

                    // Storing into an element, as in handlers[k] = () => i, escapes when the
                    // element type qualifies and the array lives outside the loop.
                    if (right.IsKindEqual(SyntaxKind.ElementAccessExpression))
                    {
                        return checkArg(type) && checkVar((right as ElementAccessExpressionSyntax).Expression);
                    }
                    else if (x.Kind() == SyntaxKind.AddAssignmentExpression)
                    {
                        // Subscribing to a delegate or event declared outside the loop escapes
                        // immediately.
                        if ((type.IsSubclassOf(model, typeof(Delegate)) || type.TypeKind == TypeKind.Delegate) && checkVar(right))
                        {
                            return true;
                        }
                    }

                    // Otherwise the assigned variable is tracked like a declarator, through its
                    // next use.
                    processedNodes.Add(x);
                    return checkArg(type) && checkAssignment(x, assignment.Left);
                }
                else if (x.IsKind(SyntaxKind.InvocationExpression))
                {
                    var invocation = (InvocationExpressionSyntax)x;
                    if (invocation.Expression.IsKind(SyntaxKind.SimpleMemberAccessExpression))
                    {
                        var memberAccess = (MemberAccessExpressionSyntax)invocation.Expression;
                        var method = model.GetSymbol(x) as IMethodSymbol;
                        var expType = model.GetTypeSymbol(memberAccess.Expression);
                        var methodName = memberAccess.Name?.Identifier.Text;
                        if (method != null && expType != null && !string.IsNullOrEmpty(methodName))
                        {
                            // Task.Start and Thread.Start end the walk as an escape without
                            // checking where the instance lives.
                            if (method.ReceiverType?.GetCachedSymbolString()?.Equals(typeof(Task).FullName, StringComparison.InvariantCulture) == true)
                            {
                                if (method.Name?.Equals("Start", StringComparison.InvariantCulture) == true)
                                {
                                    return true;
                                }
                            }
                            if (method.ReceiverType?.GetCachedSymbolString()?.Equals(typeof(Thread).FullName, StringComparison.InvariantCulture) == true)
                            {
                                if (method.Name?.Equals("Start", StringComparison.InvariantCulture) == true)
                                {
                                    return true;
                                }
                            }
                            // LINQ calls returning IEnumerable, such as Select, yield null, so the
                            // walk continues to whatever consumes the query; other Enumerable
                            // methods fall through to false.
                            if (method.ContainingType?.FullName().Equals(typeof(System.Linq.Enumerable).FullName, StringComparison.InvariantCulture) == true)
                            {
                                if (method.ReturnType?.Name.Equals("IEnumerable", StringComparison.InvariantCulture) == true)
                                    return null;
                            }
                            else if (expType.IsSubclassOf(model, typeof(System.Collections.IList)))
                            {
                                // E.g. actions.Add(() => Use(i)) with a List<Action> declared
                                // before the loop is an escape.
                                if (methodName.Equals("Add", StringComparison.InvariantCulture) || methodName.Equals("Insert", StringComparison.InvariantCulture))
                                {
                                    return checkArg(method.Parameters.FirstOrDefault()?.Type) && checkVar(memberAccess.Expression);
                                }
                            }
                            else if (expType.IsSubclassOf(model, typeof(System.Collections.IDictionary)))
                            {
                                if (methodName.Equals("Add", StringComparison.InvariantCulture) || methodName.Equals("Insert", StringComparison.InvariantCulture))
                                {
                                    // Guards the index accesses below against overloads with fewer
                                    // parameters or arguments.
                                    if (method.Parameters.Length < 2 || invocation.ArgumentList.Arguments.Count < 2)
                                        return false;
                                    // The function may be the key or the value; only the parameter
                                    // at the position whose argument contains the tracked
                                    // identifier is type-checked.
                                    bool varInvocation = invocation.ArgumentList.Arguments[0].Contains(node) ? checkArg(method.Parameters[0].Type) : false;
                                    bool varCollection = invocation.ArgumentList.Arguments[1].Contains(node) && checkArg(method.Parameters[1].Type);
                                    return (varInvocation || varCollection) && checkVar(memberAccess.Expression);
                                }
                            }
                            else if (expType.IsSubclassOf(model, typeof(System.Collections.Stack)))
                            {
                                if (methodName.Equals("Push", StringComparison.InvariantCulture))
                                {
                                    return checkArg(method.Parameters.FirstOrDefault()?.Type) && checkVar(memberAccess.Expression);
                                }
                            }
                            else if (expType.IsSubclassOf(model, typeof(System.Collections.Queue)))
                            {
                                if (methodName.Equals("Enqueue", StringComparison.InvariantCulture))
                                {
                                    return checkArg(method.Parameters.FirstOrDefault()?.Type) && checkVar(memberAccess.Expression);
                                }
                            }
                            else if (expType.IsSubclassOf(model, typeof(System.Threading.ThreadPool)))
                            {
                                if (methodName.Equals("QueueUserWorkItem", StringComparison.InvariantCulture))
                                {
                                    // QueueUserWorkItem needs no receiver check, since the call is
                                    // static.
                                    return checkArg(method.Parameters.FirstOrDefault()?.Type);
                                }
                            }
                        }
                    }
                    // Every other invocation stops the walk as non-escaping, including calls that
                    // are not member accesses.
                    return false;
                }
                // Any other ancestor kind is transparent to the walk.
                return null;
            };

            // Climbs from procNode while the parent is not the loop body, so the highest node
            // checked is the statement directly inside the body; if the body is never reached the
            // walk runs up to the root.
            mainCalc = procNode =>
            {
                SyntaxNode currentNode = procNode;
                while (currentNode.Parent != null && !ReferenceEquals(currentNode.Parent, state.CycleBody))
                {
                    currentNode = currentNode.Parent;
                    var res = checkUsing(currentNode);
                    if (res.HasValue)
                        return res.Value;
                }
                return false;
            };
            // The walk starts at the function expression itself.
            return mainCalc(lambda);
        }

        /// <summary>
        /// The three function visitors share one check through their common
        /// AnonymousFunctionExpressionSyntax base.
        /// </summary>
        public void VisitAnonymousMethodExpression(SemanticModelAdapter model, VisitInfo visitInfo, AnonymousMethodExpressionSyntax node, AnalysisResults results)
        {
            JoinLambda(model, visitInfo, node, results);
        }

        public void VisitParenthesizedLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo, ParenthesizedLambdaExpressionSyntax node, AnalysisResults results)
        {
            JoinLambda(model, visitInfo, node, results);
        }

        public void VisitSimpleLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo, SimpleLambdaExpressionSyntax node, AnalysisResults results)
        {
            JoinLambda(model, visitInfo, node, results);
        }

        /// <summary>
        /// Each loop kind passes only its body statement, so JoinCycle measures nesting from the
        /// body while change detection looks at the whole loop statement through the body's parent.
        /// </summary>
        public void VisitWhileStatement(SemanticModelAdapter model, VisitInfo visitInfo, WhileStatementSyntax node, AnalysisResults results)
        {
            JoinCycle(model, visitInfo, node.Statement, results);
        }

        public void VisitDoStatement(SemanticModelAdapter model, VisitInfo visitInfo, DoStatementSyntax node, AnalysisResults results)
        {
            JoinCycle(model, visitInfo, node.Statement, results);
        }

        public void VisitForEachStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachStatementSyntax node, AnalysisResults results)
        {
            JoinCycle(model, visitInfo, node.Statement, results);
        }

        public void VisitForEachVariableStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachVariableStatementSyntax node, AnalysisResults results)
        {
            JoinCycle(model, visitInfo, node.Statement, results);
        }

        public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
        {
            JoinCycle(model, visitInfo, node.Statement, results);
        }
    }
}
