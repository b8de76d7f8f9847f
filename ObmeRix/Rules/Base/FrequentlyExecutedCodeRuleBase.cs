/*
 * Gives analysis rules a shared base that collects findings only inside methods that
 * CodeFrequencyUtils.IsFrequentlyCalledUnityMethod accepts. Each Visit method works on a node and
 * often adds a handler to visitInfo.AfterNodeVisit; these pairs turn a shared flag on and off,
 * push and pop frequency calculators, and mark entry into and exit from loops, ifs, switches and
 * conditional expressions. Invocations, non-exception object creations and non-trivial property
 * reads whose symbols are declared in source have their interprocedural events filtered and stored
 * in NodesWithInterproceduralEvents, together with an estimated frequency. Subclasses add their
 * own findings to RuleIssues through the *IfFrequent hooks. Entries inside branches that
 * CodeFrequencyUtils.CheckBranchesFrequency reports are dropped after the if or conditional is
 * visited. When the origin method's visit ends, ApplyRule and ApplyRuleInterprocedurally run and
 * all per-method state is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Rules.Base
{
    /// <summary>
    /// T is the issue type that subclasses store in RuleIssues; RemoveAllEventsRelatedTo uses its
    /// Site to find issues located inside a removed branch.
    /// </summary>
    public abstract class FrequentlyExecutedCodeRuleBase<T> :
        IVisitVariableDeclarationRule,
        IVisitInvocationExpressionRule,
        IVisitObjectCreationExpressionRule,
        IVisitAssignmentExpressionRule,
        IVisitBinaryExpressionRule,
        IVisitInterpolatedStringExpressionRule,
        IVisitCastExpressionRule,
        IVisitMethodDeclarationRule,
        IVisitIsPatternExpressionRule,
        IVisitIfStatementRule,
        IVisitForEachStatementRule,
        IVisitForStatementRule,
        IVisitWhileStatementRule,
        IVisitImplicitObjectCreationExpressionRule,
        IVisitCatchClauseRule,
        IVisitSimpleLambdaExpressionRule,
        IVisitParenthesizedLambdaExpressionRule,
        IVisitAnonymousMethodExpressionRule,
        IVisitArrayCreationExpressionRule,
        IVisitImplicitArrayCreationExpressionRule,
        IVisitInitializerExpressionRule,
        IVisitArgumentRule,
        IVisitReturnStatementRule,
        IVisitIdentifierNameRule,
        IVisitMemberAccessExpressionRule,
        IVisitConditionalAccessExpressionRule,
        IVisitDoStatementRule,
        IVisitConditionalExpressionRule,
        IVisitContinueStatementRule,
        IVisitSwitchStatementRule,
        IVisitBreakStatementRule,
        IVisitBlockRule,
        IVisitArrowExpressionClauseRule
        where T : IEvent
    {
        /// <summary>
        /// The three kind strings are passed to AppendInterprocEvents and stored on each
        /// InterproceduralNodeEventsInfo. They also choose how the recorded node's display name is
        /// built: the member name for methods and properties, and the containing type's name for
        /// constructors.
        /// </summary>
        private const string InterprocKindProperty    = "property";
        private const string InterprocKindMethod      = "method";
        private const string InterprocKindConstructor = "constructor";

        /// <summary>
        /// AppendInterprocEvents uses this filter on the events found behind a call, constructor or
        /// property. If no event passes, the node is not recorded at all.
        /// </summary>
        protected abstract bool IsAppropriateEvent(IEvent @event, SemanticModelAdapter model);

        /// <summary>
        /// Runs once at the end of each frequently called method, while RuleIssues still holds that
        /// method's findings and before any list is cleared.
        /// </summary>
        protected abstract void ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results);
        /// <summary>
        /// Runs right after ApplyRule, while NodesWithInterproceduralEvents still holds the nodes
        /// recorded for the method that just finished.
        /// </summary>
        protected abstract void ApplyRuleInterprocedurally(SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results);

        /// <summary>
        /// Entries are kept until the origin method finishes. The only earlier removals come from
        /// RemoveAllEventsRelatedTo, which drops entries located inside a pruned branch.
        /// </summary>
        protected List<InterproceduralNodeEventsInfo> NodesWithInterproceduralEvents { get; } = new List<InterproceduralNodeEventsInfo>();
        /// <summary>
        /// Only subclasses add to this list. It is pruned by branch checks in the same way as the
        /// interprocedural list, and it is cleared after the rules are applied.
        /// </summary>
        protected List<T> RuleIssues { get; } = new List<T>();

        /// <summary>
        /// Gate tested by almost every visitor. It becomes true when a frequently called method is
        /// entered and false when that method's after-visit handler runs. It is also set to false
        /// for the subtree of a catch clause, an exception construction, a debug invocation or a
        /// coalescing right side judged rare, and SetFrequentlyExecutedCodeToTrue sets it back to
        /// true once that node has been visited.
        /// </summary>
        private bool _isFrequentlyExecutedCode;
        
        /// <summary>
        /// Holds one calculator per function body scope. Method or local-function blocks and arrow
        /// clauses push a fresh calculator, so the loops and branches counted in an enclosing scope
        /// do not shape estimates made inside a nested body.
        /// </summary>
        private Stack<InterproceduralEventFrequencyCalculator> _frequencyCalculators =
            new Stack<InterproceduralEventFrequencyCalculator>();

        /// <summary>
        /// Adds a calculator when the stack is empty, so Peek always has an element. This covers
        /// calls made before any body has pushed one and calls made after every pushed calculator
        /// has been popped.
        /// </summary>
        private Stack<InterproceduralEventFrequencyCalculator> FrequencyCalculators
        {
            get
            {
                if (_frequencyCalculators.Count == 0)
                {
                    _frequencyCalculators.Push(new InterproceduralEventFrequencyCalculator());
                }
                
                return _frequencyCalculators;
            }
        }
        
        /// <summary>
        /// Set when a frequently called method is entered. AfterVisitMethodDeclaration sets it back
        /// to null, and a null value makes that handler do nothing.
        /// </summary>
        protected MethodDeclarationSyntax OriginFrequentlyCalledMethod { get; private set; }
        /// <summary>
        /// Holds the method name without any qualifying prefix. For example, a symbol name
        /// "A.B.Update" gives LastIndexOf 3 and Substring(4), which is "Update". A name with no dot
        /// is used unchanged.
        /// </summary>
        protected string OriginFrequentlyCalledMethodName { get; private set; }

        public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            MethodDeclarationSyntax node, AnalysisResults results)
        {
            // Every other visitor is gated on the flag set here, so this check decides whether the
            // rest of the method body is analysed at all.
            if (CodeFrequencyUtils.IsFrequentlyCalledUnityMethod(model, node, out _))
            {
                _isFrequentlyExecutedCode = true;
                OriginFrequentlyCalledMethod = node;
                // The flag and the origin method are set before this lookup. If the symbol cannot
                // be resolved, the method returns before the subclass hook runs and before the
                // after-visit handler is added.
                if (!model.TryGetSymbol(OriginFrequentlyCalledMethod,
                    out IMethodSymbol symbol))
                {
                    return;
                }

                var index = symbol.Name.LastIndexOf('.');
                OriginFrequentlyCalledMethodName = index > -1 ? symbol.Name.Substring(index + 1) : symbol.Name;
                VisitMethodDeclarationIfFrequent(model, visitInfo, node, results);
                // The handler is added after the hook has run, so it fires only once the whole
                // method declaration has been visited. That handler is where the rules are
                // applied.
                visitInfo.AfterNodeVisit += AfterVisitMethodDeclaration;
            }
        }

        /// <summary>
        /// Lets a subclass prepare its own per-method state once a method has been accepted as
        /// frequently called.
        /// </summary>
        protected virtual void VisitMethodDeclarationIfFrequent(SemanticModelAdapter model, VisitInfo visitInfo,
            MethodDeclarationSyntax node, AnalysisResults results)
        {
        }

        /// <summary>
        /// The steps run in order: the subclass hook, then both rule passes, then the subclass
        /// Reset, then clearing the lists and the origin. Running the hook first lets it still read
        /// or change RuleIssues and NodesWithInterproceduralEvents before the rules use them.
        /// </summary>
        private void AfterVisitMethodDeclaration(object sender, AfterBlockVisitEventArgs eventArgs)
        {
            if (OriginFrequentlyCalledMethod == null)
            {
                return;
            }

            AfterVisitMethodDeclarationIfFrequent(sender, eventArgs);

            ApplyRule(eventArgs.Model, eventArgs.VisitInfo, eventArgs.Results);
            ApplyRuleInterprocedurally(eventArgs.Model, eventArgs.VisitInfo, eventArgs.Results);
            // Reset runs after both rule passes, so subclass state is still available while the
            // rules run. After that, everything is cleared for the next method.
            Reset();
            RuleIssues.Clear();
            NodesWithInterproceduralEvents.Clear();
            _isFrequentlyExecutedCode = false;
            OriginFrequentlyCalledMethod = null;
        }

        /// <summary>
        /// Lets a subclass clear the state it keeps per method. It is called once after each
        /// frequently called method has been processed.
        /// </summary>
        protected virtual void Reset()
        {
        }

        protected virtual void AfterVisitMethodDeclarationIfFrequent(
            object sender,
            AfterBlockVisitEventArgs eventArgs)
        {
        }

        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo,
            IfStatementSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            // The condition's virtual values let the current calculator judge how often each
            // branch runs when later frequencies are estimated.
            VirtualValuesContainer virtualValuesContainer = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, node.Condition, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                .GetVirtualValuesContainer(node.Condition);
            FrequencyCalculators.Peek().OnEnteringIfStatement(node, virtualValuesContainer, model);
            // The matching OnExitingIfStatement call runs in AfterVisitIfStatement, once both
            // branches have been visited.
            visitInfo.AfterNodeVisit += AfterVisitIfStatement;
        }

        private void AfterVisitIfStatement(object sender, AfterBlockVisitEventArgs eventArgs)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            var ifStatement = eventArgs.Node as IfStatementSyntax;

            // Pruning needs CheckBranchesFrequency only when there is something that could be
            // removed.
            if (NodesWithInterproceduralEvents.Count > 0 || RuleIssues.Count > 0)
            {
                CodeFrequencyUtils.CheckBranchesFrequency(
                    ifStatement,
                    eventArgs.Model,
                    out var is_true,
                    out var if_false,
                    out var is_frequent,
                    out var branchesAreEqual
                );

                // Branches are removed unless is_true and branchesAreEqual are both true, or
                // if_false and is_frequent are both true. For example, is_true=true,
                // branchesAreEqual=false and if_false=false removes entries inside the
                // then-statement. is_true=true with branchesAreEqual=true removes nothing.
                if ((!is_true || !branchesAreEqual) && (!if_false || !is_frequent))
                {
                    if (is_true)
                    {
                        RemoveAllEventsRelatedTo(ifStatement.Statement);
                    }
                    
                    // The else branch is pruned only when it exists. An if without an else yields
                    // no node to search.
                    if (if_false && ifStatement.Else != null)
                    {
                        RemoveAllEventsRelatedTo(ifStatement.Else.Statement);
                    }
                }
            }
            
            // Runs whether or not pruning happened, so every OnEnteringIfStatement made in
            // VisitIfStatement is matched here on the same calculator.
            FrequencyCalculators.Peek().OnExitingIfStatement();
            
            AfterVisitIfStatementIfFrequent(sender, eventArgs);
        }

        /// <summary>
        /// Runs after the calculator has left the if statement and after any pruning, so a subclass
        /// sees the lists as they are once the branches have been dropped.
        /// </summary>
        protected virtual void AfterVisitIfStatementIfFrequent(
            object sender,
            AfterBlockVisitEventArgs eventArgs)
        {
        }

        /// <summary>
        /// All four loop kinds share ProcessCycle, so foreach, for, while and do are counted the
        /// same way by the calculator.
        /// </summary>
        public void VisitForEachStatement(SemanticModelAdapter model, VisitInfo visitInfo,
            ForEachStatementSyntax node, AnalysisResults results)
        {
            ProcessCycle(visitInfo);
        }

        public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node,
            AnalysisResults results)
        {
            ProcessCycle(visitInfo);
        }

        public void VisitWhileStatement(SemanticModelAdapter model, VisitInfo visitInfo,
            WhileStatementSyntax node, AnalysisResults results)
        {
            ProcessCycle(visitInfo);
        }

        public void VisitDoStatement(SemanticModelAdapter model, VisitInfo visitInfo, DoStatementSyntax node,
            AnalysisResults results)
        {
            ProcessCycle(visitInfo);
        }

        /// <summary>
        /// Marks entry into a loop on the current calculator and adds a handler for the exit. The
        /// lambda reads FrequencyCalculators when it runs, so it calls OnExitingCycle on whichever
        /// calculator is on top at that moment.
        /// </summary>
        private void ProcessCycle(VisitInfo visitInfo)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            FrequencyCalculators.Peek().OnEnteringCycle();
            visitInfo.AfterNodeVisit += (sender, e) => { FrequencyCalculators.Peek().OnExitingCycle(); };
        }

        public void VisitVariableDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            VariableDeclarationSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            // Like most visitors here, this only forwards to the subclass hook, and only while the
            // flag is true.
            VisitVariableDeclarationIfFrequent(model, visitInfo, node, results);
        }

        /// <summary>
        /// Subclass hook for variable declarations. It is called only inside frequently executed
        /// code.
        /// </summary>
        protected virtual void VisitVariableDeclarationIfFrequent(SemanticModelAdapter model, VisitInfo visitInfo,
            VariableDeclarationSyntax node,
            AnalysisResults results)
        {
        }

        public void VisitSimpleLambdaExpression(SemanticModelAdapter model,
            VisitInfo visitInfo, SimpleLambdaExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            // The lambda body is not given its own calculator here. A block body still gets one
            // only if VisitBlock judges its parent to be a declaration or a local function.
            VisitSimpleLambdaExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitSimpleLambdaExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo, SimpleLambdaExpressionSyntax node, AnalysisResults results)
        {
        }

        public void VisitParenthesizedLambdaExpression(SemanticModelAdapter model,
            VisitInfo visitInfo, ParenthesizedLambdaExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            VisitParenthesizedLambdaExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitParenthesizedLambdaExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo, ParenthesizedLambdaExpressionSyntax node, AnalysisResults results)
        {
        }

        public void VisitAnonymousMethodExpression(SemanticModelAdapter model,
            VisitInfo visitInfo, AnonymousMethodExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            VisitAnonymousMethodExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitAnonymousMethodExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo, AnonymousMethodExpressionSyntax node, AnalysisResults results)
        {
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            // Runs before the subclass hook. For exception types this turns the flag off, so
            // neither recording nor the subclass hook runs on those creations.
            ProcessObjectCreation(model, visitInfo, node);

            // For an exception creation the flag is already false at this point, so
            // ProcessObjectCreation has suppressed this hook call.
            VisitObjectCreationExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitObjectCreationExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
        }

        public void VisitImplicitObjectCreationExpression(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ImplicitObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            // Same handling as explicit creations: both forms share
            // BaseObjectCreationExpressionSyntax, so `new()` and `new Foo()` are treated alike.
            ProcessObjectCreation(model, visitInfo, node);

            VisitImplicitObjectCreationExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitImplicitObjectCreationExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ImplicitObjectCreationExpressionSyntax node, AnalysisResults results)
        {
        }

        /// <summary>
        /// Splits object creations into two cases. Exception types turn off collection for the
        /// whole creation subtree, such as the arguments inside a `throw new ...`. Every other type
        /// with a resolvable constructor is recorded as a constructor-kind interprocedural node.
        /// </summary>
        private void ProcessObjectCreation(SemanticModelAdapter model,
            VisitInfo visitInfo,
            BaseObjectCreationExpressionSyntax node)
        {
            ISymbol symbol = model.GetSymbol(node);
            // A creation whose constructor does not resolve, or whose symbol has no containing
            // type, is neither suppressed nor recorded.
            if (symbol == null || symbol.ContainingType == null)
            {
                return;
            }

            if (symbol.ContainingType.IsSubclassOf(model, typeof(Exception)))
            {
                _isFrequentlyExecutedCode = false;
                // The flag is turned back on only after the whole creation, including its
                // arguments and initializer, has been visited.
                visitInfo.AfterNodeVisit += SetFrequentlyExecutedCodeToTrue;
            }
            else
            {
                AppendInterprocEvents(
                    model, 
                    visitInfo, 
                    node, 
                    InterprocKindConstructor
                );
            }
        }

        public void VisitInvocationExpression(SemanticModelAdapter model,
            VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            // The restore handler is added whatever the check returns. This means the flag is set
            // back to true after every invocation that is visited while the flag is on.
            _isFrequentlyExecutedCode = !CodeFrequencyUtils.IsDebugInvocation(model, node);
            visitInfo.AfterNodeVisit += SetFrequentlyExecutedCodeToTrue;

            // For a debug invocation the method stops here, so its events are not recorded and the
            // subclass hooks for it are skipped.
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            AppendInterprocEvents(
                model, 
                visitInfo, 
                node, 
                InterprocKindMethod
            );

            VisitInvocationExpressionIfFrequent(model, visitInfo, node, results);

            // The after-hook runs once the invocation's arguments have been visited, and only if
            // the flag is still true at that time.
            visitInfo.AfterNodeVisit += AfterVisitInvocationExpression;
        }

        private void AfterVisitInvocationExpression(object sender, AfterBlockVisitEventArgs eventArgs)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            AfterVisitInvocationIfFrequent(sender, eventArgs);
        }

        /// <summary>
        /// Subclass hook that runs after a non-debug invocation has been fully visited, while
        /// collection is still on.
        /// </summary>
        protected virtual void AfterVisitInvocationIfFrequent(object sender, AfterBlockVisitEventArgs eventArgs)
        {
        }

        protected virtual void VisitInvocationExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo,
            InvocationExpressionSyntax node, AnalysisResults results)
        {
        }

        public void VisitAssignmentExpression(SemanticModelAdapter model,
            VisitInfo visitInfo,
            AssignmentExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            // A `??=` whose right side the helper judges to run rarely, for example a lazy `_cache
            // ??= new List<int>()`, has its whole subtree excluded. The false argument tells the
            // helper not to require the right side to assign to the left side.
            if (node.IsKind(SyntaxKind.CoalesceAssignmentExpression) &&
                CodeFrequencyUtils.IsRightPartOfCoalescingExecutedRarely(node.Left, node.Right, model, checkRightPartIsAssignmentToLeftPart: false))
            {
                _isFrequentlyExecutedCode = false;
                visitInfo.AfterNodeVisit += SetFrequentlyExecutedCodeToTrue;
                return;
            }

            VisitAssignmentExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitAssignmentExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo,
            AssignmentExpressionSyntax node, AnalysisResults results)
        {
        }

        /// <summary>
        /// Handles `??` the same way as `??=`. Here the helper is called with its last argument set
        /// to true, and a rare right side suppresses the whole binary expression until it has been
        /// visited.
        /// </summary>
        public void VisitBinaryExpression(SemanticModelAdapter model,
            VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            if (node.IsKind(SyntaxKind.CoalesceExpression) && 
                CodeFrequencyUtils.IsRightPartOfCoalescingExecutedRarely(node.Left, node.Right, model, true))
            {
                _isFrequentlyExecutedCode = false;
                visitInfo.AfterNodeVisit += SetFrequentlyExecutedCodeToTrue;
                return;
            }

            VisitBinaryExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitBinaryExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo,
            BinaryExpressionSyntax node, AnalysisResults results)
        {
        }

        public void VisitInterpolatedStringExpression(SemanticModelAdapter model,
            VisitInfo visitInfo, InterpolatedStringExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            VisitInterpolatedStringExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitInterpolatedStringExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo,
            InterpolatedStringExpressionSyntax node, AnalysisResults results)
        {
        }

        public void VisitCastExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            CastExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            VisitCastExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitCastExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo, CastExpressionSyntax node, AnalysisResults results)
        {
        }

        public void VisitIsPatternExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            IsPatternExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            VisitIsPatternExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitIsPatternExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo, IsPatternExpressionSyntax node, AnalysisResults results)
        {
        }

        /// <summary>
        /// Code inside a catch clause is treated as rarely executed. Nothing is collected from it,
        /// and the flag is restored after the clause has been visited.
        /// </summary>
        public void VisitCatchClause(SemanticModelAdapter model, VisitInfo visitInfo,
            CatchClauseSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            _isFrequentlyExecutedCode = false;
            visitInfo.AfterNodeVisit += SetFrequentlyExecutedCodeToTrue;
        }

        /// <summary>
        /// Shared restore handler used by every suppressing visitor. It sets the flag to true
        /// without checking its earlier value.
        /// </summary>
        private void SetFrequentlyExecutedCodeToTrue(object sender, AfterBlockVisitEventArgs e)
        {
            _isFrequentlyExecutedCode = true;
        }

        public void VisitArrayCreationExpression(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ArrayCreationExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            VisitArrayCreationExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitArrayCreationExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo, ArrayCreationExpressionSyntax node, AnalysisResults results)
        {
        }

        public void VisitImplicitArrayCreationExpression(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ImplicitArrayCreationExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            VisitImplicitArrayCreationExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitImplicitArrayCreationExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ImplicitArrayCreationExpressionSyntax node, AnalysisResults results)
        {
        }

        public void VisitInitializerExpression(SemanticModelAdapter model,
            VisitInfo visitInfo,
            InitializerExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            VisitInitializerExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitInitializerExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo,
            InitializerExpressionSyntax node, AnalysisResults results)
        {
        }

        public void VisitIdentifierName(SemanticModelAdapter model,
            VisitInfo visitInfo,
            IdentifierNameSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            // Only a property whose getter is not trivial according to TypeUtils.IsTrivialProperty
            // is recorded, because such a getter runs code that may raise events. Fields, locals
            // and trivial properties are skipped.
            ISymbol symbol = model.GetSymbol(node);
            if (symbol != null && symbol.Kind == SymbolKind.Property && 
                symbol is IPropertySymbol propertySymbol && 
                TypeUtils.IsTrivialProperty(model, propertySymbol, false) == false)
            {
                AppendInterprocEvents(
                    model, 
                    visitInfo, 
                    node, 
                    InterprocKindProperty
                );
            }

            VisitIdentifierNameIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitIdentifierNameIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo,
            IdentifierNameSyntax node, AnalysisResults results)
        {
        }

        public void VisitArgument(SemanticModelAdapter model, VisitInfo visitInfo,
            ArgumentSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            VisitArgumentIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitArgumentIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ArgumentSyntax node, AnalysisResults results)
        {
        }

        /// <summary>
        /// Tells the current calculator about the continue statement, so estimates for later code
        /// in the loop can take it into account.
        /// </summary>
        public void VisitContinueStatement(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ContinueStatementSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            FrequencyCalculators.Peek().OnContinue();
            
            VisitContinueStatementIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitContinueStatementIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ContinueStatementSyntax node, AnalysisResults results)
        {
        }

        public void VisitBreakStatement(SemanticModelAdapter model, VisitInfo visitInfo,
            BreakStatementSyntax node,
            AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            // Tells the current calculator about the break statement, the same way as continue.
            FrequencyCalculators.Peek().OnBreak();

            VisitBreakStatementIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitBreakStatementIfFrequent(SemanticModelAdapter model, VisitInfo visitInfo,
            BreakStatementSyntax node,
            AnalysisResults results)
        {
        }

        public void VisitSwitchStatement(SemanticModelAdapter model, VisitInfo visitInfo,
            SwitchStatementSyntax node,
            AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }
            
            // The switch is entered here and left in AfterVisitSwitchStatement, once all its
            // sections have been visited.
            FrequencyCalculators.Peek().OnEnteredSwitch();

            VisitSwitchStatementIfFrequent(model, visitInfo, node, results);
            
            visitInfo.AfterNodeVisit += AfterVisitSwitchStatement;
        }
        
        private void AfterVisitSwitchStatement(object sender, AfterBlockVisitEventArgs eventArgs)
        {
            // Calls OnExitingSwitch without checking the flag, unlike the other after-visit
            // handlers that touch the calculator.
            FrequencyCalculators.Peek().OnExitingSwitch();
        }

        protected virtual void VisitSwitchStatementIfFrequent(SemanticModelAdapter model, VisitInfo visitInfo,
            SwitchStatementSyntax node,
            AnalysisResults results)
        {
        }
        
        public void VisitReturnStatement(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ReturnStatementSyntax node,
            AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            // Tells the current calculator about the return statement before the subclass hook
            // runs, so estimates made from then on include it.
            FrequencyCalculators.Peek().OnReturnStatement();

            VisitReturnStatementIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitReturnStatementIfFrequent(SemanticModelAdapter model, 
            VisitInfo visitInfo,
            ReturnStatementSyntax node,
            AnalysisResults results)
        {
        }

        public void VisitMemberAccessExpression(SemanticModelAdapter model,
            VisitInfo visitInfo, MemberAccessExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            // Applies the same non-trivial property test as VisitIdentifierName, this time to the
            // whole member access expression such as `obj.Prop`.
            ISymbol symbol = model.GetSymbol(node);
            if (symbol != null && symbol.Kind == SymbolKind.Property && 
                symbol is IPropertySymbol propertySymbol && 
                TypeUtils.IsTrivialProperty(model, propertySymbol, false) == false)
            {
                AppendInterprocEvents(
                    model, 
                    visitInfo, 
                    node, 
                    InterprocKindProperty
                );
            }

            VisitMemberAccessExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitMemberAccessExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo, MemberAccessExpressionSyntax node, AnalysisResults results)
        {
        }

        public void VisitConditionalAccessExpression(SemanticModelAdapter model,
            VisitInfo visitInfo, ConditionalAccessExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            // Only forwards to the subclass hook. The conditional access is not treated as a
            // branch by the calculator.
            VisitConditionalAccessExpressionIfFrequent(model, visitInfo, node, results);
        }

        protected virtual void VisitConditionalAccessExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ConditionalAccessExpressionSyntax node, AnalysisResults results)
        {
        }

        public void VisitConditionalExpression(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ConditionalExpressionSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            // Handled like an if statement: the condition's virtual values feed the calculator,
            // and after the visit the rarely taken arm is pruned.
            VirtualValuesContainer virtualValuesContainer = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, node.Condition, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                .GetVirtualValuesContainer(node.Condition);
            FrequencyCalculators.Peek().OnEnteringConditionExpression(node, virtualValuesContainer, model);
            visitInfo.AfterNodeVisit += AfterVisitConditionalExpression;

            VisitConditionalExpressionIfFrequent(model, visitInfo, node, results);
        }

        /// <summary>
        /// Unlike AfterVisitIfStatement, this does not check the flag or whether the lists are
        /// empty. It always leaves the conditional on the calculator first, then removes entries in
        /// WhenTrue when is_true is set and in WhenFalse when is_false is set.
        /// </summary>
        private void AfterVisitConditionalExpression(object sender, AfterBlockVisitEventArgs e)
        {
            var cond_expr = (ConditionalExpressionSyntax)e.Node;
            
            FrequencyCalculators.Peek().OnExitingConditionExpression(cond_expr);

            CodeFrequencyUtils.CheckBranchesFrequency(
                cond_expr,
                e.Model,
                out var is_true,
                out var is_false
            );
            
            if (is_true)
            {
                RemoveAllEventsRelatedTo(cond_expr.WhenTrue);
            }

            if (is_false)
            {
                RemoveAllEventsRelatedTo(cond_expr.WhenFalse);
            }
        }
        
        protected virtual void VisitConditionalExpressionIfFrequent(SemanticModelAdapter model,
            VisitInfo visitInfo,
            ConditionalExpressionSyntax node, AnalysisResults results)
        {
        }
        
        /// <summary>
        /// SyntaxNode.Contains also matches the node itself, so an entry whose site is exactly the
        /// branch expression is removed too. Both lists are pruned in the same way.
        /// </summary>
        private void RemoveAllEventsRelatedTo(SyntaxNode node)
        {
            NodesWithInterproceduralEvents.RemoveAll(eventInfo => node.Contains(eventInfo.InterproceduralNode));
            RuleIssues.RemoveAll(issue => node.Contains(issue.Site));
        }

        /// <summary>
        /// Records a call, constructor or property access as an interprocedural node. It needs a
        /// symbol with at least one source declaration, so members known only from metadata are
        /// skipped. The events found behind the node are passed through IsAppropriateEvent, and the
        /// node is stored only if at least one event passes.
        /// </summary>
        private void AppendInterprocEvents(
            SemanticModelAdapter model, 
            VisitInfo visitInfo, 
            ExpressionSyntax node, 
            string interpocNodeKindStr
            )
        {
            if (model.TryGetSymbol(node, out ISymbol symbol) && symbol.DeclaringSyntaxReferences.Length > 0)
            {
                VirtualValuesContainer virtualValuesContainer = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, node, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                    .GetVirtualValuesContainer(node);
                HashSet<IEvent> events = VirtualValuesUtils.FindInterproceduralEvents(node, 
                    model, 
                    virtualValuesContainer,
                    visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken); 

                if (events.Count > 0)
                {
                    List<IEvent> filteredEvents =
                        events.Where(@event => IsAppropriateEvent(@event, model)).ToList();

                    if (filteredEvents.Count > 0)
                    {
                        // For example, `new Foo(x)` is recorded under "Foo" and `bar.Run()` under
                        // "Run". An unknown kind gives null, and the next line then uses the
                        // node's normalized text instead.
                        var interprocNodeName = interpocNodeKindStr switch
                        {
                            InterprocKindMethod => symbol.Name,
                            InterprocKindProperty => symbol.Name,
                            InterprocKindConstructor => symbol.ContainingType.Name,
                            _ => null
                        };
                        
                        interprocNodeName ??= node.GetNormalizedText();

                        // The frequency is taken from the top calculator at visit time. It
                        // therefore reflects the loops, branches and jumps entered so far in the
                        // current body.
                        NodesWithInterproceduralEvents.Add(new InterproceduralNodeEventsInfo(
                            filteredEvents, 
                            node,
                            EstimateFrequency(node, model),
                            interpocNodeKindStr,
                            interprocNodeName));
                    }
                }
            }
        }

        /// <summary>
        /// Asks the calculator on top of the stack for the node's frequency. The result depends on
        /// the enter and exit calls made so far in the current scope.
        /// </summary>
        protected float EstimateFrequency(SyntaxNode eventSite, SemanticModelAdapter model)
        {
            return FrequencyCalculators.Peek().CalculateFrequency(eventSite);
        }
        
        public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            var parentKind = node.Parent.Kind();
            
            // Only a block that forms the body of a declaration or local function starts a new
            // calculator. Blocks inside loops or ifs keep using the enclosing one.
            if (SyntaxNodeUtils.IsDeclaration(parentKind) || parentKind == SyntaxKind.LocalFunctionStatement)
            {
                FrequencyCalculators.Push(new InterproceduralEventFrequencyCalculator());    
            }
    
            // AfterVisitBlock repeats the same parent-kind test, so each push made here is matched
            // by exactly one pop.
            visitInfo.AfterNodeVisit += AfterVisitBlock;
        }
        
        private void AfterVisitBlock(object sender, AfterBlockVisitEventArgs e)
        {
            // The handler removes itself first, so it does not fire again for later nodes visited
            // through the same VisitInfo.
            e.VisitInfo.AfterNodeVisit -= AfterVisitBlock;
            
            var parentKind = e.Node.Parent.Kind();
            
            if (SyntaxNodeUtils.IsDeclaration(parentKind) || parentKind == SyntaxKind.LocalFunctionStatement)
            {
                FrequencyCalculators.Pop();
            }
        }

        /// <summary>
        /// An expression-bodied member or local function gets a fresh calculator for every arrow
        /// clause visited while the flag is on. AfterVisitArrowExpressionClause pops it.
        /// </summary>
        public void VisitArrowExpressionClause(SemanticModelAdapter model, VisitInfo visitInfo,
            ArrowExpressionClauseSyntax node, AnalysisResults results)
        {
            if (!_isFrequentlyExecutedCode)
            {
                return;
            }

            FrequencyCalculators.Push(new InterproceduralEventFrequencyCalculator());    
            visitInfo.AfterNodeVisit += AfterVisitArrowExpressionClause;
        }
        
        private void AfterVisitArrowExpressionClause(object sender, AfterBlockVisitEventArgs e)
        {
            e.VisitInfo.AfterNodeVisit -= AfterVisitArrowExpressionClause;
            FrequencyCalculators.Pop();
        }

        /// <summary>
        /// Record for one interprocedural node. It holds the filtered events, the syntax node, the
        /// frequency estimated when the node was recorded, its kind string and its display name.
        /// </summary>
        protected class InterproceduralNodeEventsInfo
        {
            internal List<IEvent> Events { get; }
            internal SyntaxNode InterproceduralNode { get; }
            /// <summary>
            /// The frequency is fixed when the node is recorded, so later changes in calculator
            /// state do not change it.
            /// </summary>
            internal float InterproceduralNodeFrequency { get; }
            internal string InterprocNodeKindAsString { get; }
            internal string InterprocNodeName { get; }

            internal InterproceduralNodeEventsInfo(
                List<IEvent> events, 
                ExpressionSyntax interproceduralNode,
                float interproceduralNodeFrequency,
                string interprocNodeKindStr,
                string interprocNodeName
            )
            {
                Events = events;
                InterproceduralNode = interproceduralNode;
                InterprocNodeKindAsString = interprocNodeKindStr;
                InterprocNodeName = interprocNodeName;
                InterproceduralNodeFrequency = interproceduralNodeFrequency;
            }
        }
    }
}
