using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Core.Walkers
{
    /// <summary>
    /// Walks one syntax tree and calls, at each node, the rules that implement the visitor
    /// interface of the node's kind. Around each node it keeps a VisitInfo (see CommonVisit) and
    /// lets the virtual values processor follow the values of the variables.
    /// </summary>
    public partial class CSharpRulesWalker : CSharpSyntaxWalker, IDisposable
    {
        /// <summary>
        /// With [ThreadStatic], each thread has its own stack. A field initializer would run on one
        /// thread only, so the property below creates the stack lazily.
        /// </summary>
        [ThreadStatic]
        private static Stack<CSharpRulesWalker> _threadWalkers;

        /// <summary>
        /// The walkers working on this thread, the innermost (an evaluator started by a rule or by
        /// the processor) on top.
        /// </summary>
        private static Stack<CSharpRulesWalker> _currentThreadWalkers => _threadWalkers ??= new Stack<CSharpRulesWalker>();

        /// <summary>
        /// Both stay null unless the options give a positive timeout.
        /// </summary>
        private readonly CancellationTokenSource _timeoutCancellationTokenSource;
        private readonly System.Threading.Timer _timeoutTimer;
        private bool _disposed;

        public SemanticModelAdapter Model { get; }

        public SyntaxTree FullTree { get; }

        public AnalyzerOptions Options { get; }

        public RulesContainer RulesContainer { get; }

        public AnalysisResults Result { get; }

        /// <summary>
        /// A dummy walker (a data-flow evaluator) calls no rules.
        /// </summary>
        public bool DummyVisitor { get; }

        /// <summary>
        /// Whether the processor marks the code after a call that never returns as unreachable.
        /// </summary>
        private readonly bool _calculateHaltReachability;

        /// <summary>
        /// The key under which the node after which code can no longer be reached is tagged on the
        /// visit info of its block.
        /// </summary>
        public object ReachabilityTagger { get; } = new object();

        public VisitInfoContainer VisitInfoContainer { get; protected set; }

        public VirtualValuesProcessor VirtualValuesProcessor { get; protected set; }

        /// <summary>
        /// Cancelled when the analysis is cancelled or when the walk of this tree exceeds the
        /// timeout of the options.
        /// </summary>
        public CancellationToken TimeoutAndGlobalCancellationToken { get; }

        private readonly CancellationToken _globalCancellationToken;

        /// <summary>
        /// The walker goes onto the stack of the thread that builds it, not of the thread that
        /// later walks.
        /// </summary>
        public CSharpRulesWalker(
            SemanticModelAdapter model,
            SyntaxTree fullTree,
            AnalyzerOptions options,
            RulesContainer rulesContainer,
            AnalysisResults results,
            CancellationToken cancellationToken,
            SyntaxWalkerDepth depth = SyntaxWalkerDepth.StructuredTrivia,
            bool calculateReachability = true,
            bool dummyVisitor = false)
            : base(depth)
        {
            Model = model;
            FullTree = fullTree;
            Options = options;
            RulesContainer = rulesContainer;
            Result = results;
            DummyVisitor = dummyVisitor;
            _calculateHaltReachability = calculateReachability;
            _globalCancellationToken = cancellationToken;

            // Null options or a timeout of zero or less means no timer, and the token is the
            // global one.
            var timeout = options?.Timeout ?? TimeSpan.Zero;
            if (timeout > TimeSpan.Zero)
            {
                // The source is linked, so a global cancellation also cancels this token.
                _timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // The timer fires once, because its period is infinite. It starts here, not in
                // WalkFullTree, so time spent before the walk counts against the timeout.
                _timeoutTimer = new System.Threading.Timer(_ => _timeoutCancellationTokenSource.Cancel(), null, timeout, System.Threading.Timeout.InfiniteTimeSpan);
                TimeoutAndGlobalCancellationToken = _timeoutCancellationTokenSource.Token;
            }
            else
            {
                TimeoutAndGlobalCancellationToken = cancellationToken;
            }

            // An evaluator (a dummy walker) builds its own container and processor.
            if (!dummyVisitor && fullTree != null)
            {
                // CommonVisit uses VisitInfoContainer without a check, so a dummy walker or one
                // built without a tree must set it before visiting.
                VisitInfoContainer = new VisitInfoContainer(this);
                VirtualValuesProcessor = new VirtualValuesProcessor(model, VisitInfoContainer, false, this);
            }

            // The walker is pushed last, once everything it exposes is set.
            _currentThreadWalkers.Push(this);
        }

        /// <summary>
        /// Walks the whole tree. Returns false when the walk ran out of time; a cancelled analysis
        /// throws. Of the warnings given at the same place, those that another one hides (see
        /// _duplicateCodesMap) are dropped.
        /// </summary>
        public bool WalkFullTree()
        {
            try
            {
                // FullTree must not be null here, though the constructor accepts null.
                Visit(FullTree.GetRoot(TimeoutAndGlobalCancellationToken));
            }
            catch (OperationCanceledException) when (!_globalCancellationToken.IsCancellationRequested)
            {
                // Only a timeout returns false, and the warnings found so far then stay without
                // duplicate removal. A global cancellation is not caught and goes on up.
                return false;
            }

            // Removal waits for the whole walk, because a hiding warning may be reported after the
            // one it hides.
            RemoveHiddenDuplicates();
            return true;
        }

        private void RemoveHiddenDuplicates()
        {
            var errors = Result.ListErrorInfo;
            var hidden = new HashSet<ErrorInfo>();

            // Every error is checked against every other, so the cost is quadratic in the count.
            foreach (var error in errors)
            {
                if (!_duplicateCodesMap.TryGetValue(error.ErrorCode, out var hiddenCodes))
                    continue;

                // An error without positions uses its file and line as its one position.
                var positions = error.Positions.Any()
                    ? (IEnumerable<SourceFilePosition>)error.Positions
                    : new[] { new SourceFilePosition(error.FileName, error.LineNumber) };

                foreach (var other in errors)
                {
                    if (hiddenCodes.Item2.Contains(other.ErrorCode)
                        && positions.Any(position => IsLocationForReportSpecified(other, position)))
                        hidden.Add(other);
                }
            }

            // Removal happens after the loops, because a List must not change while foreach runs
            // over it.
            errors.RemoveAll(hidden.Contains);
        }

        /// <summary>
        /// The visit of one node: the processor prepares the values the node works in
        /// (beforeVirtualValuesProcessHandler: the container of its body, and for an if the one of
        /// its else branch), the node's VisitInfo enters the container, the rules of the node's
        /// kind run, then its children are walked (baseVisit) and the rules that subscribed to
        /// AfterNodeVisit report. Once the node has left the container, the processor merges its
        /// values back (afterVirtualValuesProcessHandler gets the two containers and the VisitInfo).
        /// </summary>
        protected void CommonVisit(
            Type typeRuleBase,
            SyntaxNode node,
            Action<IRule, VisitInfo> actionVisitRule,
            Action baseVisit,
            Func<Tuple<VirtualValuesContainer, List<VirtualValuesContainer>>> beforeVirtualValuesProcessHandler = null,
            Action<Tuple<VirtualValuesContainer, List<VirtualValuesContainer>, VisitInfo>> afterVirtualValuesProcessHandler = null,
            VisibleVariablesContainer visibleVariablesContainer = null)
        {
            // The check at every node lets a timeout stop the walk within one node.
            TimeoutAndGlobalCancellationToken.ThrowIfCancellationRequested();

            // This runs before the VisitInfo exists, so that the containers it returns can be
            // attached to it.
            var containers = beforeVirtualValuesProcessHandler?.Invoke();

            var visitInfo = CreateVisitInfo(node, visibleVariablesContainer);
            visitInfo.VirtualValues = containers?.Item1;
            // Only an if gets the else container: the first of the list.
            if (node.IsKind(SyntaxKind.IfStatement))
                visitInfo.WhenFalseVirtualValues = containers?.Item2?.FirstOrDefault();

            // Add and RemoveLast are paired through finally, so the container stays balanced when
            // a rule, a child or a cancellation throws.
            VisitInfoContainer.Add(visitInfo);
            try
            {
                // The node's own rules run first, then the default-visit rules, both before the
                // children are walked.
                VisitRules(typeRuleBase, node, actionVisitRule, visitInfo);
                VisitRules(typeof(IDefaultVisitRule), node,
                    (rule, info) => ((IDefaultVisitRule)rule).DefaultVisit(Model, info, node, Result), visitInfo);

                baseVisit();

                // This is raised after the whole subtree is walked, and never when the visit
                // threw.
                visitInfo.RaiseAfterNodeVisit();
            }
            finally
            {
                VisitInfoContainer.RemoveLast();
            }

            // This is outside finally, so it does not run when the visit throws. It runs after the
            // VisitInfo has left the container.
            afterVirtualValuesProcessHandler?.Invoke(Tuple.Create(containers?.Item1, containers?.Item2, visitInfo));
        }

        /// <summary>
        /// The VisitInfo of a node; an evaluator that needs more about a node kind builds its own.
        /// </summary>
        protected virtual VisitInfo CreateVisitInfo(SyntaxNode node, VisibleVariablesContainer visibleVariablesContainer)
        {
            return node.Kind() switch
            {
                SyntaxKind.IfStatement => new IfVisitInfo(VisitInfoContainer, Model, node, visibleVariablesContainer, DummyVisitor),
                SyntaxKind.SwitchStatement => new SwitchVisitInfo(VisitInfoContainer, Model, node, visibleVariablesContainer, DummyVisitor),
                SyntaxKind.TryStatement => new TryVisitInfo(VisitInfoContainer, Model, node, restoreFromNode: null,
                    usePreviousContainerForFlowWithoutExceptions: false, startExecutionNodes: null, resetAssignedVarsInFinally: true,
                    visibleVariablesContainer, DummyVisitor),
                _ => new VisitInfo(VisitInfoContainer, Model, node, visibleVariablesContainer, DummyVisitor)
            };
        }

        /// <summary>
        /// Calls each rule of the group. A rule that fails is logged and the walk goes on with the
        /// other rules; cancellation and timeout stop the walk.
        /// </summary>
        protected virtual void VisitRules(Type typeRuleBase, SyntaxNode node, Action<IRule, VisitInfo> actionVisitRule, VisitInfo visitInfo)
        {
            // A dummy walker also skips the IDefaultVisitRule group.
            if (DummyVisitor)
                return;

            // A group without rules is null.
            var rules = RulesContainer[typeRuleBase];
            if (rules == null)
                return;

            foreach (var rule in rules)
            {
                // With benchmarks on, each rule's time is summed per file (DotNetAnalyzer prints
                // the totals).
                System.Diagnostics.Stopwatch stopwatch = null;
                // Only non-dummy walkers get here, and they read Options without a null check.
                if (Options.DisplayBenchmarks)
                {
                    var ruleKey = (rule as IRuleInfo)?.ErrorCode ?? rule.GetType().Name;
                    if (!Result.DiagnosticsElapsedTime.TryGetValue(ruleKey, out stopwatch))
                        Result.DiagnosticsElapsedTime[ruleKey] = stopwatch = new System.Diagnostics.Stopwatch();
                    // Start resumes a stopwatch that already exists, so a rule's time adds up over
                    // all nodes.
                    stopwatch.Start();
                }
                try
                {
                    actionVisitRule(rule, visitInfo);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is thrown again before the catch-all below, which would
                    // otherwise swallow the timeout.
                    throw;
                }
                catch (Exception e)
                {
                    // Roslyn lines start at 0, so 1 is added for the log.
                    EVBENORLogger.LogError(e, string.Format("{0} at {1}({2})",
                        (rule as IRuleInfo)?.ErrorCode ?? rule.GetType().Name, FullTree?.FilePath, node.GetLocation().GetLineSpan().StartLinePosition.Line + 1));
                }
                finally
                {
                    // The stopwatch stops even when the rule throws, so the failing call's time
                    // still counts.
                    stopwatch?.Stop();
                }
            }
        }

        public override void VisitAccessorDeclaration(AccessorDeclarationSyntax node)
        {
            CommonVisit(typeof(IVisitAccessorDeclarationRule), node,
                (rule, visitInfo) => (rule as IVisitAccessorDeclarationRule).VisitAccessorDeclaration(Model, visitInfo, node, Result),
                () => base.VisitAccessorDeclaration(node));
        }

        public override void VisitAccessorList(AccessorListSyntax node)
        {
            CommonVisit(typeof(IVisitAccessorListRule), node,
                (rule, visitInfo) => (rule as IVisitAccessorListRule).VisitAccessorList(Model, visitInfo, node, Result),
                () => base.VisitAccessorList(node));
        }

        public override void VisitAliasQualifiedName(AliasQualifiedNameSyntax node)
        {
            CommonVisit(typeof(IVisitAliasQualifiedNameRule), node,
                (rule, visitInfo) => (rule as IVisitAliasQualifiedNameRule).VisitAliasQualifiedName(Model, visitInfo, node, Result),
                () => base.VisitAliasQualifiedName(node));
        }

        /// <summary>
        /// `delegate { }` has no parameter list, so it declares no visible variables.
        /// </summary>
        public override void VisitAnonymousMethodExpression(AnonymousMethodExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitAnonymousMethodExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitAnonymousMethodExpressionRule).VisitAnonymousMethodExpression(Model, visitInfo, node, Result),
                () => base.VisitAnonymousMethodExpression(node),
                visibleVariablesContainer: node.ParameterList?.Parameters is { } parameters
                    ? new VisibleVariablesContainer(node, parameters)
                    : null);
        }

        public override void VisitAnonymousObjectCreationExpression(AnonymousObjectCreationExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitAnonymousObjectCreationExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitAnonymousObjectCreationExpressionRule).VisitAnonymousObjectCreationExpression(Model, visitInfo, node, Result),
                () => base.VisitAnonymousObjectCreationExpression(node));
        }

        public override void VisitAnonymousObjectMemberDeclarator(AnonymousObjectMemberDeclaratorSyntax node)
        {
            CommonVisit(typeof(IVisitAnonymousObjectMemberDeclaratorRule), node,
                (rule, visitInfo) => (rule as IVisitAnonymousObjectMemberDeclaratorRule).VisitAnonymousObjectMemberDeclarator(Model, visitInfo, node, Result),
                () => base.VisitAnonymousObjectMemberDeclarator(node));
        }

        public override void VisitArgument(ArgumentSyntax node)
        {
            CommonVisit(typeof(IVisitArgumentRule), node,
                (rule, visitInfo) => (rule as IVisitArgumentRule).VisitArgument(Model, visitInfo, node, Result),
                () => base.VisitArgument(node));
        }

        public override void VisitArgumentList(ArgumentListSyntax node)
        {
            CommonVisit(typeof(IVisitArgumentListRule), node,
                (rule, visitInfo) => (rule as IVisitArgumentListRule).VisitArgumentList(Model, visitInfo, node, Result),
                () => base.VisitArgumentList(node));
        }

        public override void VisitArrayCreationExpression(ArrayCreationExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitArrayCreationExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitArrayCreationExpressionRule).VisitArrayCreationExpression(Model, visitInfo, node, Result),
                () => base.VisitArrayCreationExpression(node));
        }

        public override void VisitArrayRankSpecifier(ArrayRankSpecifierSyntax node)
        {
            CommonVisit(typeof(IVisitArrayRankSpecifierRule), node,
                (rule, visitInfo) => (rule as IVisitArrayRankSpecifierRule).VisitArrayRankSpecifier(Model, visitInfo, node, Result),
                () => base.VisitArrayRankSpecifier(node));
        }

        public override void VisitArrayType(ArrayTypeSyntax node)
        {
            CommonVisit(typeof(IVisitArrayTypeRule), node,
                (rule, visitInfo) => (rule as IVisitArrayTypeRule).VisitArrayType(Model, visitInfo, node, Result),
                () => base.VisitArrayType(node));
        }

        public override void VisitArrowExpressionClause(ArrowExpressionClauseSyntax node)
        {
            CommonVisit(typeof(IVisitArrowExpressionClauseRule), node,
                (rule, visitInfo) => (rule as IVisitArrowExpressionClauseRule).VisitArrowExpressionClause(Model, visitInfo, node, Result),
                () => base.VisitArrowExpressionClause(node));
        }

        /// <summary>
        /// The processor sees the assignment before its rules and children run, and again after
        /// them; the before handler gives no containers.
        /// </summary>
        public override void VisitAssignmentExpression(AssignmentExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitAssignmentExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitAssignmentExpressionRule).VisitAssignmentExpression(Model, visitInfo, node, Result),
                () => base.VisitAssignmentExpression(node),
                () => { VirtualValuesProcessor.BeforeProcessAssignment(node); return Tuple.Create<VirtualValuesContainer, List<VirtualValuesContainer>>(null, null); },
                containers => VirtualValuesProcessor.AfterProcessAssignment(node));
        }

        public override void VisitAttribute(AttributeSyntax node)
        {
            CommonVisit(typeof(IVisitAttributeRule), node,
                (rule, visitInfo) => (rule as IVisitAttributeRule).VisitAttribute(Model, visitInfo, node, Result),
                () => base.VisitAttribute(node));
        }

        public override void VisitAttributeArgument(AttributeArgumentSyntax node)
        {
            CommonVisit(typeof(IVisitAttributeArgumentRule), node,
                (rule, visitInfo) => (rule as IVisitAttributeArgumentRule).VisitAttributeArgument(Model, visitInfo, node, Result),
                () => base.VisitAttributeArgument(node));
        }

        public override void VisitAttributeArgumentList(AttributeArgumentListSyntax node)
        {
            CommonVisit(typeof(IVisitAttributeArgumentListRule), node,
                (rule, visitInfo) => (rule as IVisitAttributeArgumentListRule).VisitAttributeArgumentList(Model, visitInfo, node, Result),
                () => base.VisitAttributeArgumentList(node));
        }

        public override void VisitAttributeList(AttributeListSyntax node)
        {
            CommonVisit(typeof(IVisitAttributeListRule), node,
                (rule, visitInfo) => (rule as IVisitAttributeListRule).VisitAttributeList(Model, visitInfo, node, Result),
                () => base.VisitAttributeList(node));
        }

        public override void VisitAttributeTargetSpecifier(AttributeTargetSpecifierSyntax node)
        {
            CommonVisit(typeof(IVisitAttributeTargetSpecifierRule), node,
                (rule, visitInfo) => (rule as IVisitAttributeTargetSpecifierRule).VisitAttributeTargetSpecifier(Model, visitInfo, node, Result),
                () => base.VisitAttributeTargetSpecifier(node));
        }

        public override void VisitAwaitExpression(AwaitExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitAwaitExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitAwaitExpressionRule).VisitAwaitExpression(Model, visitInfo, node, Result),
                () => base.VisitAwaitExpression(node));
        }

        public override void VisitBadDirectiveTrivia(BadDirectiveTriviaSyntax node)
        {
            CommonVisit(typeof(IVisitBadDirectiveTriviaRule), node,
                (rule, visitInfo) => (rule as IVisitBadDirectiveTriviaRule).VisitBadDirectiveTrivia(Model, visitInfo, node, Result),
                () => base.VisitBadDirectiveTrivia(node));
        }

        public override void VisitBaseExpression(BaseExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitBaseExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitBaseExpressionRule).VisitBaseExpression(Model, visitInfo, node, Result),
                () => BaseVisitBaseExpression(node));
        }

        public override void VisitBaseList(BaseListSyntax node)
        {
            CommonVisit(typeof(IVisitBaseListRule), node,
                (rule, visitInfo) => (rule as IVisitBaseListRule).VisitBaseList(Model, visitInfo, node, Result),
                () => BaseVisitBaseList(node));
        }

        public override void VisitBinaryExpression(BinaryExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitBinaryExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitBinaryExpressionRule).VisitBinaryExpression(Model, visitInfo, node, Result),
                () => BaseVisitBinaryExpression(node));
        }

        public override void VisitBinaryPattern(BinaryPatternSyntax node)
        {
            CommonVisit(typeof(IVisitBinaryPatternRule), node,
                (rule, visitInfo) => (rule as IVisitBinaryPatternRule).VisitBinaryPattern(Model, visitInfo, node, Result),
                () => base.VisitBinaryPattern(node));
        }

        public override void VisitBlock(BlockSyntax node)
        {
            // Only locals declared by statements directly in this block are taken, not those in
            // nested statements.
            CommonVisit(typeof(IVisitBlockRule), node,
                (rule, visitInfo) => (rule as IVisitBlockRule).VisitBlock(Model, visitInfo, node, Result),
                () => BaseVisitBlock(node),
                visibleVariablesContainer: node.Statements.OfType<LocalDeclarationStatementSyntax>().Any()
                    ? new VisibleVariablesContainer(node, node.Statements.OfType<LocalDeclarationStatementSyntax>().SelectMany(statement => statement.Declaration.Variables))
                    : null);
        }

        public override void VisitBracketedArgumentList(BracketedArgumentListSyntax node)
        {
            CommonVisit(typeof(IVisitBracketedArgumentListRule), node,
                (rule, visitInfo) => (rule as IVisitBracketedArgumentListRule).VisitBracketedArgumentList(Model, visitInfo, node, Result),
                () => BaseVisitBracketedArgumentList(node));
        }

        public override void VisitCollectionExpression(CollectionExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitCollectionExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitCollectionExpressionRule).VisitCollectionExpression(Model, visitInfo, node, Result),
                () => base.VisitCollectionExpression(node));
        }

        public override void VisitImplicitObjectCreationExpression(ImplicitObjectCreationExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitImplicitObjectCreationExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitImplicitObjectCreationExpressionRule).VisitImplicitObjectCreationExpression(Model, visitInfo, node, Result),
                () => base.VisitImplicitObjectCreationExpression(node));
        }

        public override void VisitIsPatternExpression(IsPatternExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitIsPatternExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitIsPatternExpressionRule).VisitIsPatternExpression(Model, visitInfo, node, Result),
                () => base.VisitIsPatternExpression(node));
        }

        public override void VisitLocalDeclarationStatement(LocalDeclarationStatementSyntax node)
        {
            CommonVisit(typeof(IVisitLocalDeclarationStatementRule), node,
                (rule, visitInfo) => (rule as IVisitLocalDeclarationStatementRule).VisitLocalDeclarationStatement(Model, visitInfo, node, Result),
                () => BaseVisitLocalDeclarationStatement(node));
        }

        public override void VisitLocalFunctionStatement(LocalFunctionStatementSyntax node)
        {
            CommonVisit(typeof(IVisitLocalFunctionStatementRule), node,
                (rule, visitInfo) => (rule as IVisitLocalFunctionStatementRule).VisitLocalFunctionStatement(Model, visitInfo, node, Result),
                () => BaseVisitLocalFunctionStatement(node),
                visibleVariablesContainer: node.ParameterList?.Parameters is { } parameters
                    ? new VisibleVariablesContainer(node, parameters)
                    : null);
        }

        public override void VisitLockStatement(LockStatementSyntax node)
        {
            CommonVisit(typeof(IVisitLockStatementRule), node,
                (rule, visitInfo) => (rule as IVisitLockStatementRule).VisitLockStatement(Model, visitInfo, node, Result),
                () => BaseVisitLockStatement(node));
        }

        /// <summary>
        /// The processor works only after the access and its children.
        /// </summary>
        public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitMemberAccessExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitMemberAccessExpressionRule).VisitMemberAccessExpression(Model, visitInfo, node, Result),
                () => BaseVisitMemberAccessExpression(node),
                () => Tuple.Create<VirtualValuesContainer, List<VirtualValuesContainer>>(null, null),
                containers => VirtualValuesProcessor.AfterProcessMemberAccessExpression(node));
        }

        public override void VisitMethodDeclaration(MethodDeclarationSyntax node)
        {
            CommonVisit(typeof(IVisitMethodDeclarationRule), node,
                (rule, visitInfo) => (rule as IVisitMethodDeclarationRule).VisitMethodDeclaration(Model, visitInfo, node, Result),
                () => BaseVisitMethodDeclaration(node),
                visibleVariablesContainer: node.ParameterList?.Parameters is { } parameters
                    ? new VisibleVariablesContainer(node, parameters)
                    : null);
        }

        public override void VisitNamespaceDeclaration(NamespaceDeclarationSyntax node)
        {
            CommonVisit(typeof(IVisitNamespaceDeclarationRule), node,
                (rule, visitInfo) => (rule as IVisitNamespaceDeclarationRule).VisitNamespaceDeclaration(Model, visitInfo, node, Result),
                () => BaseVisitNamespaceDeclaration(node));
        }

        public override void VisitObjectCreationExpression(ObjectCreationExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitObjectCreationExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitObjectCreationExpressionRule).VisitObjectCreationExpression(Model, visitInfo, node, Result),
                () => BaseVisitObjectCreationExpression(node));
        }

        public override void VisitOperatorDeclaration(OperatorDeclarationSyntax node)
        {
            CommonVisit(typeof(IVisitOperatorDeclarationRule), node,
                (rule, visitInfo) => (rule as IVisitOperatorDeclarationRule).VisitOperatorDeclaration(Model, visitInfo, node, Result),
                () => BaseVisitOperatorDeclaration(node),
                visibleVariablesContainer: node.ParameterList?.Parameters is { } parameters
                    ? new VisibleVariablesContainer(node, parameters)
                    : null);
        }

        public override void VisitOrderByClause(OrderByClauseSyntax node)
        {
            CommonVisit(typeof(IVisitOrderByClauseRule), node,
                (rule, visitInfo) => (rule as IVisitOrderByClauseRule).VisitOrderByClause(Model, visitInfo, node, Result),
                () => BaseVisitOrderByClause(node));
        }

        public override void VisitParenthesizedExpression(ParenthesizedExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitParenthesizedExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitParenthesizedExpressionRule).VisitParenthesizedExpression(Model, visitInfo, node, Result),
                () => BaseVisitParenthesizedExpression(node));
        }

        public override void VisitParenthesizedLambdaExpression(ParenthesizedLambdaExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitParenthesizedLambdaExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitParenthesizedLambdaExpressionRule).VisitParenthesizedLambdaExpression(Model, visitInfo, node, Result),
                () => BaseVisitParenthesizedLambdaExpression(node),
                visibleVariablesContainer: node.ParameterList?.Parameters is { } parameters
                    ? new VisibleVariablesContainer(node, parameters)
                    : null);
        }

        public override void VisitPostfixUnaryExpression(PostfixUnaryExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitPostfixUnaryExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitPostfixUnaryExpressionRule).VisitPostfixUnaryExpression(Model, visitInfo, node, Result),
                () => BaseVisitPostfixUnaryExpression(node));
        }

        public override void VisitPrefixUnaryExpression(PrefixUnaryExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitPrefixUnaryExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitPrefixUnaryExpressionRule).VisitPrefixUnaryExpression(Model, visitInfo, node, Result),
                () => base.VisitPrefixUnaryExpression(node));
        }

        public override void VisitPropertyDeclaration(PropertyDeclarationSyntax node)
        {
            CommonVisit(typeof(IVisitPropertyDeclarationRule), node,
                (rule, visitInfo) => (rule as IVisitPropertyDeclarationRule).VisitPropertyDeclaration(Model, visitInfo, node, Result),
                () => base.VisitPropertyDeclaration(node));
        }

        public override void VisitQueryExpression(QueryExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitQueryExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitQueryExpressionRule).VisitQueryExpression(Model, visitInfo, node, Result),
                () => base.VisitQueryExpression(node));
        }

        public override void VisitRecordDeclaration(RecordDeclarationSyntax node)
        {
            CommonVisit(typeof(IVisitRecordDeclarationRule), node,
                (rule, visitInfo) => (rule as IVisitRecordDeclarationRule).VisitRecordDeclaration(Model, visitInfo, node, Result),
                () => base.VisitRecordDeclaration(node));
        }

        public override void VisitReturnStatement(ReturnStatementSyntax node)
        {
            CommonVisit(typeof(IVisitReturnStatementRule), node,
                (rule, visitInfo) => (rule as IVisitReturnStatementRule).VisitReturnStatement(Model, visitInfo, node, Result),
                () => base.VisitReturnStatement(node));
        }

        /// <summary>
        /// A simple lambda always has exactly one parameter.
        /// </summary>
        public override void VisitSimpleLambdaExpression(SimpleLambdaExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitSimpleLambdaExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitSimpleLambdaExpressionRule).VisitSimpleLambdaExpression(Model, visitInfo, node, Result),
                () => base.VisitSimpleLambdaExpression(node),
                visibleVariablesContainer: new VisibleVariablesContainer(node, new SyntaxNode[] { node.Parameter }));
        }

        public override void VisitTupleExpression(TupleExpressionSyntax node)
        {
            CommonVisit(typeof(IVisitTupleExpressionRule), node,
                (rule, visitInfo) => (rule as IVisitTupleExpressionRule).VisitTupleExpression(Model, visitInfo, node, Result),
                () => base.VisitTupleExpression(node));
        }

        /// <summary>
        /// This and the …Internal methods below walk a node's children without running that node's
        /// own rules.
        /// </summary>
        private void VisitStructDeclarationInternal(StructDeclarationSyntax node)
        {
            base.VisitStructDeclaration(node);
        }

        private void VisitSwitchExpressionInternal(SwitchExpressionSyntax node)
        {
            base.VisitSwitchExpression(node);
        }

        private void VisitSwitchExpressionArmInternal(SwitchExpressionArmSyntax node)
        {
            base.VisitSwitchExpressionArm(node);
        }

        private void VisitSwitchSectionInternal(SwitchSectionSyntax node)
        {
            base.VisitSwitchSection(node);
        }

        private void VisitSwitchStatementInternal(SwitchStatementSyntax node)
        {
            base.VisitSwitchStatement(node);
        }

        private void VisitThisExpressionInternal(ThisExpressionSyntax node)
        {
            base.VisitThisExpression(node);
        }

        private void VisitThrowExpressionInternal(ThrowExpressionSyntax node)
        {
            base.VisitThrowExpression(node);
        }

        private void VisitThrowStatementInternal(ThrowStatementSyntax node)
        {
            base.VisitThrowStatement(node);
        }

        private void VisitTryStatementInternal(TryStatementSyntax node)
        {
            base.VisitTryStatement(node);
        }

        private void VisitTypeArgumentListInternal(TypeArgumentListSyntax node)
        {
            base.VisitTypeArgumentList(node);
        }

        private void VisitTypeConstraintInternal(TypeConstraintSyntax node)
        {
            base.VisitTypeConstraint(node);
        }

        private void VisitTypeCrefInternal(TypeCrefSyntax node)
        {
            base.VisitTypeCref(node);
        }

        private void VisitTypeOfExpressionInternal(TypeOfExpressionSyntax node)
        {
            base.VisitTypeOfExpression(node);
        }

        private void VisitTypeParameterInternal(TypeParameterSyntax node)
        {
            base.VisitTypeParameter(node);
        }

        private void VisitTypeParameterConstraintClauseInternal(TypeParameterConstraintClauseSyntax node)
        {
            base.VisitTypeParameterConstraintClause(node);
        }

        private void VisitTypeParameterListInternal(TypeParameterListSyntax node)
        {
            base.VisitTypeParameterList(node);
        }

        private void VisitUndefDirectiveTriviaInternal(UndefDirectiveTriviaSyntax node)
        {
            base.VisitUndefDirectiveTrivia(node);
        }

        private void VisitUsingDirectiveInternal(UsingDirectiveSyntax node)
        {
            base.VisitUsingDirective(node);
        }

        private void VisitUsingStatementInternal(UsingStatementSyntax node)
        {
            base.VisitUsingStatement(node);
        }

        private void VisitVariableDeclarationInternal(VariableDeclarationSyntax node)
        {
            base.VisitVariableDeclaration(node);
        }

        private void VisitWhenClauseInternal(WhenClauseSyntax node)
        {
            base.VisitWhenClause(node);
        }
    }
}
