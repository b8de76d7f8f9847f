/*
 * Reports code in files that use a Unity namespace when, after an awaited call switches execution
 * to a background thread, the code uses properties, makes calls or creates objects that the
 * analyzer marks as potentially thread-unsafe before switching back to the main thread. Each block
 * under a declaration, local function or parenthesized lambda pushes a RuleInfo, which collects
 * switching events and unsafe-API events while its body is visited. When the visitor reports that
 * the block is finished, ApplyRule orders those events along the execution flow and groups the
 * unsafe uses that fall between a background switch and the next main-thread switch.
 * CreateSwitchingContexts then splits each group into warnings. The await flag, shared between
 * visits, marks which invocations are awaited.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;
using System;
using System.Collections.Generic;
using System.Linq;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3214CSharpRule : ISingleErrorCodeRule, IVisitUsingDirectiveRule, IVisitBlockRule,
        IVisitInvocationExpressionRule, IVisitMemberAccessExpressionRule, IVisitObjectCreationExpressionRule,
        IVisitImplicitObjectCreationExpressionRule, IVisitAwaitExpressionRule
    {
        public string ErrorCode => "V3214";

        public uint Level => 2;

        public uint CWEId => 691;

        public AnalyzerType AnalyzerType => AnalyzerType.Unity;

        /// <summary>
        /// Stack of per-procedure collectors, whose top receives every collected event. The base
        /// entry has no RootNode, so events seen outside any pushed procedure can still call Peek
        /// without failing on an empty stack, and ApplyRule would skip that entry.
        /// </summary>
        private Stack<RuleInfo> _ruleInfos = new Stack<RuleInfo>(new RuleInfo[] { new RuleInfo() });

        /// <summary>
        /// Set by the first using directive that resolves to a Unity namespace; nothing in this
        /// class resets it, and every collecting method returns early while it is false.
        /// </summary>
        private bool _isUnityProjectCode = false;

        /// <summary>
        /// True from an await expression's visit until the visitor's next AfterNodeVisit
        /// notification, so invocations visited inside the await count as awaited.
        /// </summary>
        private bool _isAwaitedExpression = false;

        /// <summary>
        /// Default cap on how many non-switch events CreateSwitchingContexts turns into warning
        /// positions for one group.
        /// </summary>
        private const int _targetEventCollectedLimitValue = 3;

        public void VisitUsingDirective(SemanticModelAdapter model, VisitInfo visitInfo, UsingDirectiveSyntax node, AnalysisResults results)
        {
            // Once the flag is set, the symbol lookup is skipped for later directives.
            if (!_isUnityProjectCode && model.TryGetSymbol<INamespaceSymbol>(node.Name, out var namespaceSymbol))
            {
                if (namespaceSymbol.IsUnityNamespace())
                {
                    _isUnityProjectCode = true;
                }
            }
        }

        public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
        {
            if (!_isUnityProjectCode)
            {
                return;
            }

            // Blocks under other statements (if, loops and so on) share the collector of their
            // enclosing procedure.
            var parentKind = node.Parent.Kind();
            // Create new info when we recognize a declaration with a new execution flow
            if (parentKind.IsDeclaration() ||
                parentKind == Microsoft.CodeAnalysis.CSharp.SyntaxKind.LocalFunctionStatement ||
                parentKind == Microsoft.CodeAnalysis.CSharp.SyntaxKind.ParenthesizedLambdaExpression)
            {
                _ruleInfos.Push(new RuleInfo());
                // RootNode is the declaration or function itself, so ApplyRule can distribute
                // events along that procedure's execution flow.
                _ruleInfos.Peek().RootNode = node.Parent;

                void OnBlockVisit(object sender, AfterBlockVisitEventArgs e)
                {
                    // Unsubscribing first makes the handler run only once, for this block.
                    visitInfo.AfterNodeVisit -= OnBlockVisit;
                    ApplyRule(model, visitInfo, results);
                    // The pop must follow ApplyRule, which reads the top of the stack.
                    _ruleInfos.Pop();
                }

                visitInfo.AfterNodeVisit += OnBlockVisit;
            }
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            CollectTargetEvents(model, visitInfo, node);
        }

        public void VisitMemberAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo, MemberAccessExpressionSyntax node, AnalysisResults results)
        {
            // Only member accesses that resolve to a property are collected here; other member
            // accesses are ignored by this visit.
            if (model.TryGetSymbol<IPropertySymbol>(node, out var _))
            {
                CollectTargetEvents(model, visitInfo, node);
            }
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            CollectTargetEvents(model, visitInfo, node);
        }

        public void VisitImplicitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ImplicitObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            CollectTargetEvents(model, visitInfo, node);
        }

        public void VisitAwaitExpression(SemanticModelAdapter model, VisitInfo visitInfo, AwaitExpressionSyntax node, AnalysisResults results)
        {
            _isAwaitedExpression = true;
            
            // The result of the awaited expression is not transmitted to the declaration/assignment
            // because most of the time an await expression is the root for new virtual value event sequence
            // It is a kind of hack
            visitInfo.AfterNodeVisit += (_, _) => _isAwaitedExpression = false;
        }

        private void CollectTargetEvents(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax node)
        {
            if (!_isUnityProjectCode)
            {
                return;
            }

            var info = _ruleInfos.Peek();
            if (!model.TryGetSymbol<ISymbol>(node, out var symbol))
            {
                return;
            }

            // Only an awaited invocation can be a thread switch. In the callback, a background
            // switch raises the flag, and a switch is recorded only once the flag is up, so a
            // main-thread switch that comes before any background switch is dropped.
            if (_isAwaitedExpression && symbol is IMethodSymbol methodSymbol && node is InvocationExpressionSyntax)
            {
                SwitchingThreadInAsyncUnityCodeEvent.AppendIfNecessary(methodSymbol, kind =>
                {
                    if (kind == SwitchingThreadInAsyncUnityCodeEvent.SwitchingTargetKind.BackgroundThread)
                    {
                        info.HasSwitchingToBackgroundThreadEvent = true;
                    }

                    if (info.HasSwitchingToBackgroundThreadEvent)
                    {
                        info.SwitchingThreadEvents.Add(new SwitchingThreadInAsyncUnityCodeEvent(node, kind));
                    }
                });
            }
            // A node just recorded as a switch point is not also checked as an unsafe API use.
            if (info.SwitchingThreadEvents.LastOrDefault()?.Site == node)
            {
                return;
            }

            // Until some background switch has been seen in this procedure, nothing can be used
            // off the main thread, so no unsafe-API search is done.
            if (!info.HasSwitchingToBackgroundThreadEvent)
            {
                return;
            }

            // Builds the virtual-value context for the node so that FindInterproceduralEvents can
            // follow the node into the code it reaches.
            var container = VirtualValuesFinder
                .Create(model, visitInfo.ParentContainer, node, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                .GetVirtualValuesContainer(node);

            var foundEvents =
                VirtualValuesUtils.FindInterproceduralEvents(
                    node, model, container, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
            var switchingThreadOnMainEvents = foundEvents
                .OfType<SwitchingThreadInAsyncUnityCodeEvent>()
                .Where(e => e.TargetKind == SwitchingThreadInAsyncUnityCodeEvent.SwitchingTargetKind.MainThread);

            // Maps each main-thread switch found through the node to its enclosing declaration,
            // local function or anonymous function, found by walking up the parent chain.
            var switchingThreadOnMainEventsBefore = new Dictionary<SwitchingThreadInAsyncUnityCodeEvent, SyntaxNode>();
            foreach (var switchingThread in switchingThreadOnMainEvents)
            {
                var procedure = switchingThread.Site;
                while (!procedure.Kind().IsDeclaration() && procedure is not LocalFunctionStatementSyntax && procedure is not AnonymousFunctionExpressionSyntax)
                {
                    procedure = procedure.Parent;
                }

                switchingThreadOnMainEventsBefore.Add(switchingThread, procedure!);
            }

            var potentialUnsafeApiEvents = foundEvents.OfType<UsingPotentialThreadUnsafeUnityAPIEvent>();
            var excludeEvents = new List<UsingPotentialThreadUnsafeUnityAPIEvent>();
            foreach (var unsafeApi in potentialUnsafeApiEvents)
            {
                foreach (var switchingThread in switchingThreadOnMainEvents)
                {
                    // An unsafe use is dropped when it lies inside the same procedure as a
                    // main-thread switch and starts after that switch ends, because by then
                    // execution is back on the main thread.
                    if (switchingThreadOnMainEventsBefore[switchingThread].Contains(unsafeApi.Site))
                    {
                        if (switchingThread.Site.Span.End < unsafeApi.Site.Span.Start)
                        {
                            excludeEvents.Add(unsafeApi);
                        }
                    }
                }
            }

            // Only the unsafe uses that no main-thread switch has covered are kept.
            info.TargetEvents.AddRange(potentialUnsafeApiEvents.Where(e => !excludeEvents.Contains(e)));

            // When the interprocedural search found any unsafe use, even one that was excluded,
            // the node itself is not checked again directly.
            if (potentialUnsafeApiEvents.Any())
            {
                return;
            }

            // The fallback checks the node on its own and adds it as a target event when it counts
            // as a thread-unsafe API use.
            UsingPotentialThreadUnsafeUnityAPIEvent.AppendIfNecessary(
                node, model, () => info.TargetEvents.Add(new UsingPotentialThreadUnsafeUnityAPIEvent(node)));
        }

        private void ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
        {
            RuleInfo info = _ruleInfos.Peek();
            // A procedure with no unsafe-API events cannot produce a warning, whatever switches it
            // contains.
            if (info.RootNode is null || info.TargetEvents.Count == 0)
            {
                return;
            }

            // Switching events are merged with the target events so that both can be placed in
            // order on each execution path.
            var events = new List<IEvent>(info.TargetEvents.Count + info.SwitchingThreadEvents.Count);
            events.AddRange(info.TargetEvents);
            events.AddRange(info.SwitchingThreadEvents);

            var eventSequences = SyntaxNodeUtils.DistributeEventsAlongExecutionFlow(events, info.RootNode, (ev) => ev.OriginatingNode, 100);

            // Shared across all sequences, so a node reached on several execution paths is
            // reported in at most one group.
            var positionsClosedForWarning = new List<TextSpan>();

            var eventsForAnalysis = new List<List<IEvent>>();
            foreach (var eventSequence in eventSequences)
            {
                var eventGroup = new List<IEvent>();
                foreach (var ev in eventSequence)
                {
                    if (ev is SwitchingThreadInAsyncUnityCodeEvent switchEvent)
                    {
                        if (switchEvent.TargetKind ==
                            SwitchingThreadInAsyncUnityCodeEvent.SwitchingTargetKind.BackgroundThread)
                        {
                            // If this is not the first switching we don't add it to the group
                            if (eventGroup.Count == 0)
                            {
                                eventGroup.Add(switchEvent);
                            }
                        }
                        else
                        {
                            // Only group that has more than one element can generate a warning
                            if (eventGroup.Count > 1)
                            {
                                eventsForAnalysis.Add(eventGroup);
                            }

                            // Starting a fresh group after a main-thread switch lets a later
                            // background switch open a new group.
                            eventGroup = new List<IEvent>();
                        }
                    }
                    else if (ev is UsingPotentialThreadUnsafeUnityAPIEvent unsafeApi &&
                             // We do not add unsafe calls if they are not between the switchings
                             eventGroup.Count > 0 &&
                             // We do not warn in the same place twice
                             !positionsClosedForWarning.Contains(unsafeApi.OriginatingNode.Span))
                    {
                        eventGroup.Add(unsafeApi);

                        positionsClosedForWarning.Add(unsafeApi.OriginatingNode.Span);
                    }
                }

                // A sequence that ends while still on the background thread closes its last group
                // here, under the same more-than-one rule.
                if (eventGroup.Count > 1)
                {
                    eventsForAnalysis.Add(eventGroup);
                }
            }

            foreach (var eventGroup in eventsForAnalysis)
            {
                foreach (var warningInfo in CreateSwitchingContexts(eventGroup))
                {
                    var messageFirstPart = AnalyzerResources.V3214Message;
                    // The verb in the message depends on whether the first reported node resolves
                    // to a property.
                    var typeOfCode = model.TryGetSymbol<IPropertySymbol>(warningInfo.NodeForMessage, out _)
                        ? "Using"
                        : "Calling";
                    var messageSecondPart = string.Format(
                        AnalyzerResources.V3214MessageVerbose, typeOfCode,
                        warningInfo.NodeForMessage.GetNormalizedText());
                    // One error is appended for each WarningInfo, and all of its positions are
                    // passed together.
                    results.AppendError(
                        this, warningInfo.Positions, messageFirstPart, messageSecondPart,
                        null, null, AnalyzerResources.V3214MessageVerbose, null);
                }
            }
        }

        /// <summary>
        /// Per-procedure state that lives from the block's push to its pop.
        /// </summary>
        private class RuleInfo
        {
            public SyntaxNode RootNode;

            public bool HasSwitchingToBackgroundThreadEvent = false;

            public List<UsingPotentialThreadUnsafeUnityAPIEvent> TargetEvents = new List<UsingPotentialThreadUnsafeUnityAPIEvent>();

            public List<SwitchingThreadInAsyncUnityCodeEvent> SwitchingThreadEvents = new List<SwitchingThreadInAsyncUnityCodeEvent>();
        }

        /// <summary>
        /// Positions holds the nodes of one reported error, and NodeForMessage holds the node named
        /// in its message text.
        /// </summary>
        private class WarningInfo
        {
            public List<SyntaxNode> Positions;

            public SyntaxNode NodeForMessage;
        }

        /// <summary>
        /// Each warning starts with the background switch's node, plus its site when the call is
        /// wrapped, and then takes unsafe events until positionsOfWarningNum would be exceeded. For
        /// example, with an unwrapped switch S, an unwrapped A, a wrapped B and an unwrapped C: A
        /// gives [S,A]; B is checked as 2 &lt; 4-1 and gives [S,A,Bo,Bs]; C meets 4 &gt;= 4, so it
        /// opens a new warning [S,C]. The limit of 3 then stops any fourth event.
        /// </summary>
        private static List<WarningInfo> CreateSwitchingContexts(
            List<IEvent> events,
            int positionsOfWarningNum = 4,
            int eventsLimit = _targetEventCollectedLimitValue)
        {
            var warnings = new List<WarningInfo>();
            if (events.Count <= 1)
            {
                return warnings;
            }

            var switchingThreadMainEvent = events.FirstOrDefault(e => e is SwitchingThreadInAsyncUnityCodeEvent);
            if (switchingThreadMainEvent is null)
            {
                return warnings;
            }

            // In some cases unsafe call is wrapped by another call and it is how we are able to track it (the same position)
            bool hasWrapper = switchingThreadMainEvent.Site != switchingThreadMainEvent.OriginatingNode;
            warnings.Add(new WarningInfo()
            {
                Positions = new List<SyntaxNode>() { switchingThreadMainEvent.OriginatingNode }
            });
            if (hasWrapper)
            {
                warnings.Last().Positions.Add(switchingThreadMainEvent.Site);
            }

            foreach (var @event in events)
            {
                if (eventsLimit == 0)
                {
                    break;
                }

                if (@event == switchingThreadMainEvent)
                {
                    continue;
                }
                
                var latestWarningInfo = warnings.Last();
                bool nextEventHasWrapper = @event.Site != @event.OriginatingNode;
                // A wrapped event adds two positions, so the threshold is lowered by one to keep
                // the event's two nodes together in the same warning.
                if (latestWarningInfo.Positions.Count >= (positionsOfWarningNum - (nextEventHasWrapper ? 1 : 0)))
                {
                    latestWarningInfo = new WarningInfo()
                    {
                        Positions = new List<SyntaxNode>() { switchingThreadMainEvent.OriginatingNode }
                    };
                    if (hasWrapper)
                    {
                        latestWarningInfo.Positions.Add(switchingThreadMainEvent.Site);
                    }

                    warnings.Add(latestWarningInfo);
                }

                // The first event placed in each warning names it in the message.
                latestWarningInfo.NodeForMessage ??= @event.Site;

                latestWarningInfo.Positions.Add(@event.OriginatingNode);
                if (nextEventHasWrapper)
                {
                    latestWarningInfo.Positions.Add(@event.Site);
                }

                // Only non-switch events that were placed count toward the limit.
                eventsLimit--;
            }

            return warnings;
        }
    }
}
