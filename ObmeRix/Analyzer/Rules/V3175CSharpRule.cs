/*
 * Reports async methods, local functions and lambdas in which an await runs between a
 * Monitor.Enter or TryEnter call and the matching Monitor.Exit. Each visited body pushes its own
 * MethodState onto a stack and registers ExitMethod for after the node, so nested lambdas and
 * local functions track locks separately and the enclosing state resumes afterwards. Invocation
 * visits push and pop lock calls. Await and await-foreach visits record an await seen while a lock
 * is held. If visits mute that recording inside TryEnter-guarded branches. At an Exit with a
 * recorded await, one error is reported and the rule is switched off for that body.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3175CSharpRule : ISingleErrorCodeRule,
        IVisitMethodDeclarationRule, IVisitInvocationExpressionRule, IVisitAwaitExpressionRule,
        IVisitForEachStatementRule, IVisitIfStatementRule, IVisitSimpleLambdaExpressionRule,
        IVisitLocalFunctionStatementRule, IVisitParenthesizedLambdaExpressionRule
    {
        private class MethodState
        {
            /// <summary>
            /// Shared instance used for every non-async body and whenever no body is open; lock
            /// calls are ignored while it is current, so its stacks stay empty.
            /// </summary>
            public static MethodState RuleDisabledState = new ()
            {
                IsRuleEnabled = false
            };

            public bool IsRuleEnabled { get; set; }
            /// <summary>
            /// Set by a TryEnter call and cleared when an Exit finds a TryEnter on top of the lock
            /// stack; while set, every if statement counts as guarded.
            /// </summary>
            public bool TryEnterVisited { get; set; }
            /// <summary>
            /// While true, await expressions and await foreach are not recorded.
            /// </summary>
            public bool IsInsideIfStatementAfterTryEnter { get; set; }
            /// <summary>
            /// Counts if statements opened in this body, so the guard flag is cleared only when the
            /// outermost one finishes.
            /// </summary>
            public int IfNestingLevels { get; set; }
            public int MethodNestingLevels { get; set; }
            public Stack<CSharpSyntaxNode> LockNodes = new ();
            /// <summary>
            /// Subset of LockNodes pushed while no await had been recorded; equal counts mean every
            /// pending lock predates the await.
            /// </summary>
            public Stack<CSharpSyntaxNode> LockNodesBeforeAwait = new ();
            /// <summary>
            /// Latest await or await foreach met while a lock was pending outside a TryEnter guard;
            /// null until then.
            /// </summary>
            public CSharpSyntaxNode ResultAwaitNode;
        }

        public string ErrorCode => "V3175";
        public uint Level { get; } = 1;
        public uint CWEId => 667;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        private Stack<MethodState> _methodStates = new ();
        private MethodState _currentMethodState = MethodState.RuleDisabledState;

        /// <summary>
        /// Async bodies get a fresh enabled state and others get the shared disabled one, and the
        /// local functions and lambdas below do the same.
        /// </summary>
        public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            MethodDeclarationSyntax node, AnalysisResults results)
        {
            var methodIsAsync = node.Modifiers.Any(modifier => modifier.Text == "async");

            if (methodIsAsync)
            {
                EnterMethod( /*isRuleEnabled*/true);
            }
            else
            {
                EnterMethod( /*isRuleEnabled*/false);
            }

            visitInfo.AfterNodeVisit += ExitMethod;
        }

        public void VisitLocalFunctionStatement(SemanticModelAdapter model, VisitInfo visitInfo,
            LocalFunctionStatementSyntax node, AnalysisResults results)
        {
            var methodIsAsync = node.Modifiers.Any(modifier => modifier.Text == "async");

            if (methodIsAsync)
            {
                EnterMethod( /*isRuleEnabled*/true);
            }
            else
            {
                EnterMethod( /*isRuleEnabled*/false);
            }

            visitInfo.AfterNodeVisit += ExitMethod;
        }

        public void VisitParenthesizedLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            ParenthesizedLambdaExpressionSyntax node, AnalysisResults results)
        {
            var methodIsAsync = node.Modifiers.Any(modifier => modifier.Text == "async");

            if (methodIsAsync)
            {
                EnterMethod( /*isRuleEnabled*/true);
            }
            else
            {
                EnterMethod( /*isRuleEnabled*/false);
            }

            visitInfo.AfterNodeVisit += ExitMethod;
        }

        public void VisitSimpleLambdaExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            SimpleLambdaExpressionSyntax node, AnalysisResults results)
        {
            var methodIsAsync = node.Modifiers.Any(modifier => modifier.Text == "async");

            if (methodIsAsync)
            {
                EnterMethod( /*isRuleEnabled*/true);
            }
            else
            {
                EnterMethod( /*isRuleEnabled*/false);
            }

            visitInfo.AfterNodeVisit += ExitMethod;
        }

        /// <summary>
        /// The if is marked as guarded when a TryEnter was already seen in this body, or when its
        /// condition contains a Monitor.TryEnter call such as if (Monitor.TryEnter(o)); unresolved
        /// calls are skipped.
        /// </summary>
        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo,
            IfStatementSyntax node, AnalysisResults results)
        {
            if (!_currentMethodState.IsRuleEnabled)
            {
                return;
            }

            if (_currentMethodState.TryEnterVisited)
            {
                _currentMethodState.IsInsideIfStatementAfterTryEnter = true;
            }
            else
            {
                var invocations = node.Condition.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>();
                foreach (var invocation in invocations)
                {
                    if (!model.TryGetSymbol(invocation, out IMethodSymbol symbol))
                    {
                        continue;
                    }

                    if (TypeUtils.AreTypesEqual(symbol.ContainingType, typeof(System.Threading.Monitor))
                        && "TryEnter" == symbol.Name)
                    {
                        _currentMethodState.IsInsideIfStatementAfterTryEnter = true;
                        break;
                    }
                }
            }

            _currentMethodState.IfNestingLevels++;
            visitInfo.AfterNodeVisit += AfterVisitIfStatement;
        }

        /// <summary>
        /// Example: nested ifs raise the counter to 2; finishing the inner one drops it to 1 and
        /// keeps the flag, and finishing the outer one drops it to 0 and clears it.
        /// </summary>
        private void AfterVisitIfStatement(object sender, AfterBlockVisitEventArgs e)
        {
            _currentMethodState.IfNestingLevels--;
            if (_currentMethodState.IfNestingLevels == 0)
            {
                _currentMethodState.IsInsideIfStatementAfterTryEnter = false;
            }
        }

        public void VisitForEachStatement(SemanticModelAdapter model, VisitInfo visitInfo,
            ForEachStatementSyntax node, AnalysisResults results)
        {
            // Awaits matter only while a lock call is pending; in a disabled body LockNodes is
            // empty, so non-async code is filtered here too.
            if (_currentMethodState.LockNodes.Count == 0 || _currentMethodState.IsInsideIfStatementAfterTryEnter)
            {
                return;
            }

            if (node.AwaitKeyword != default)
            {
                _currentMethodState.ResultAwaitNode = node;
            }
        }

        public void VisitAwaitExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            AwaitExpressionSyntax node, AnalysisResults results)
        {
            if (_currentMethodState.LockNodes.Count == 0 || _currentMethodState.IsInsideIfStatementAfterTryEnter)
            {
                return;
            }

            _currentMethodState.ResultAwaitNode = node;
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            InvocationExpressionSyntax node, AnalysisResults results)
        {
            if (!_currentMethodState.IsRuleEnabled)
            {
                return;
            }

            // Only calls resolving to a System.Threading.Monitor method change the state.
            if (!model.TryGetSymbol(node, out IMethodSymbol symbol))
            {
                return;
            }

            if (!TypeUtils.AreTypesEqual(symbol.ContainingType, typeof(System.Threading.Monitor)))
            {
                return;
            }

            // A lock call joins LockNodesBeforeAwait only while no await has been recorded.
            if ("Enter" == symbol.Name)
            {
                _currentMethodState.LockNodes.Push(node);
                if (_currentMethodState.ResultAwaitNode == null)
                {
                    _currentMethodState.LockNodesBeforeAwait.Push(node);
                }
            }
            else if ("TryEnter" == symbol.Name)
            {
                _currentMethodState.TryEnterVisited = true;
                _currentMethodState.LockNodes.Push(node);
                if (_currentMethodState.ResultAwaitNode == null)
                {
                    _currentMethodState.LockNodesBeforeAwait.Push(node);
                }
            }
            else if ("Exit" == symbol.Name)
            {
                // Example: Enter(a); await t; Exit(a) leaves counts 1 and 1 with an await
                // recorded, so the error fires. With Enter(a); await t; Enter(b); Exit(b) the
                // counts are 2 and 1, so Exit(b) only pops b and Exit(a) then reports.
                var areLockNodeCountsEqual = _currentMethodState.LockNodesBeforeAwait.Count
                                             == _currentMethodState.LockNodes.Count;

                if (_currentMethodState.ResultAwaitNode != null && areLockNodeCountsEqual)
                {
                    // The error spans the await, the top pending lock call, which is popped here,
                    // and this Exit.
                    results.AppendError(this, new List<SyntaxNode>
                    {
                        _currentMethodState.ResultAwaitNode,
                        _currentMethodState.LockNodes.Pop(),
                        node
                    }, AnalyzerResources.V3175Message);
                    // Switching the rule off allows at most one report per body.
                    _currentMethodState.IsRuleEnabled = false;
                    return;
                }

                // An Exit that closes a TryEnter ends the guard, so later if statements are no
                // longer treated as guarded.
                if (_currentMethodState.LockNodes.Count != 0)
                {
                    if (model.GetSymbol(_currentMethodState.LockNodes.Peek())?.Name == "TryEnter")
                    {
                        _currentMethodState.TryEnterVisited = false;
                    }
                }

                // An Exit with no pending lock call changes nothing; with matching counts both
                // stacks drop their top entry so they stay aligned.
                if (_currentMethodState.LockNodes.Count != 0)
                {
                    if (areLockNodeCountsEqual)
                    {
                        _currentMethodState.LockNodesBeforeAwait.Pop();
                    }

                    _currentMethodState.LockNodes.Pop();
                }
            }
        }


        private void EnterMethod(bool isRuleEnabled)
        {
            if (isRuleEnabled)
            {
                _currentMethodState = new MethodState
                {
                    IsRuleEnabled = true
                };
            }
            else
            {
                _currentMethodState = MethodState.RuleDisabledState;
            }

            _methodStates.Push(_currentMethodState);
        }

        /// <summary>
        /// Restores the enclosing body's state, or the shared disabled state once the outermost
        /// body ends.
        /// </summary>
        private void ExitMethod(object sender, AfterBlockVisitEventArgs e)
        {
            _methodStates.Pop();
            if (_methodStates.Count != 0)
            {
                _currentMethodState = _methodStates.Peek();
            }
            else
            {
                _currentMethodState = MethodState.RuleDisabledState;
            }
        }
    }
}
