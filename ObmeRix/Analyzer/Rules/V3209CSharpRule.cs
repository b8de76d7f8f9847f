/*
 * Finds a UnityEngine Awaitable, or an object of a type derived from it, that is awaited more than
 * once within one method or local function body. Visiting such a body clears the shared dictionary
 * and subscribes a report handler. The await, call, creation and property-assignment visits that
 * follow fill the dictionary, keyed by the node where each value originates. The handler groups
 * each origin's events along the execution flow and reports every group with two or more events.
 */
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.Text;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Core.Utils;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3209CSharpRule : ISingleErrorCodeRule,
        IVisitInvocationExpressionRule,
        IVisitObjectCreationExpressionRule,
        IVisitAssignmentExpressionRule,
        IVisitImplicitObjectCreationExpressionRule,
        IVisitAwaitExpressionRule,
        IVisitBlockRule
    {
        /// <summary>
        /// Site is the await expression. InterproceduralNode is the call argument through which the
        /// await was reached, or null for an await written directly in the body.
        /// </summary>
        private class AwaitedAwaitableEvent
        {
            public AwaitExpressionSyntax Site;
            public SyntaxNode InterproceduralNode;
        }

        public string ErrorCode => "V3209";

        public uint Level => 2;

        public uint CWEId => 0u;

        public AnalyzerType AnalyzerType => AnalyzerType.Unity;

        //For every AwaitableObject we store an event list
        private Dictionary<SyntaxNode, List<AwaitedAwaitableEvent>> _awaitableObjectsAndRelevantAwaitedEvents =
            new Dictionary<SyntaxNode, List<AwaitedAwaitableEvent>>();

        public void VisitBlock(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
        {
            ApplyRule(node, model, visitInfo, results);
        }

        public void VisitAwaitExpression(SemanticModelAdapter model, VisitInfo visitInfo, AwaitExpressionSyntax node,
            AnalysisResults results)
        {
            var expression = node.Expression.SkipParenthesizeCastAndAs();

            ITypeSymbol typeSymbol = model.GetTypeSymbol(expression);
            if (typeSymbol == null)
            {
                return;
            }

            // The type itself or any of its base types must be named Awaitable in UnityEngine, so
            // derived types count too.
            var isAwaitable = typeSymbol.GetAllBaseTypesAndSelf().Any(baseType =>
                baseType.Name == "Awaitable" && baseType.ContainingNamespace.GetCachedSymbolString() == "UnityEngine");
            if (!isAwaitable)
            {
                return;
            }

            // The Site of the Origin annotation is used as the dictionary key, so awaits whose
            // values share an origin end up in one list.
            var virtualValue =
                model.GetReferenceVirtualValue(visitInfo.ParentContainer, expression, isByReferenceParameter: true);
            var variableAnnotation = virtualValue?.FindAnnotation(OriginType.Value);
            if (variableAnnotation == null)
            {
                return;
            }

            var awaitedEvent = new AwaitedAwaitableEvent
            {
                Site = node
            };

            if (!_awaitableObjectsAndRelevantAwaitedEvents.ContainsKey(variableAnnotation.Site))
            {
                _awaitableObjectsAndRelevantAwaitedEvents.Add(variableAnnotation.Site, new List<AwaitedAwaitableEvent>());
            }

            //100 is the event capacity for every awaitableObj
            if (_awaitableObjectsAndRelevantAwaitedEvents[variableAnnotation.Site].Count < 100)
            {
                // Once the cap is reached, further direct awaits of this origin are dropped.
                _awaitableObjectsAndRelevantAwaitedEvents[variableAnnotation.Site].Add(awaitedEvent);
            }
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo,
            InvocationExpressionSyntax node, AnalysisResults results)
        {
            CollectInterproceduralEvents(node, model, visitInfo, results);
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo,
            ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            ProcessObjCreation(model, visitInfo, node, results);
        }

        public void VisitImplicitObjectCreationExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo,
            ImplicitObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            ProcessObjCreation(model, visitInfo, node, results);
        }

        private void ProcessObjCreation(SemanticModelAdapter model, VisitInfo visitInfo, BaseObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            CollectInterproceduralEvents(node, model, visitInfo, results);
        }

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            AssignmentExpressionSyntax node, AnalysisResults results)
        {
            // Only assignments whose left side resolves to a property go on; fields, locals and
            // unresolved targets return here.
            var symbol = model.GetSymbol(node.Left);
            if (symbol?.Kind != SymbolKind.Property)
            {
                return;
            }
            CollectInterproceduralEvents(node, model, visitInfo, results);
        }

        /// <summary>
        /// Called by the after-visit handler. For each origin, DistributeEventsAlongExecutionFlow
        /// splits the events relative to the visited node, placing each event by its argument node
        /// if it has one and by its await otherwise.
        /// </summary>
        private void AppendErrorsIfNecessary(AnalysisResults results, AfterBlockVisitEventArgs afterVisitEventArgs)
        {
            foreach (var awaitedEvents in _awaitableObjectsAndRelevantAwaitedEvents.Values)
            {
                var groupsOfAwaitedEvents =
                    awaitedEvents.DistributeEventsAlongExecutionFlow(
                        afterVisitEventArgs.Node,
                        e => e.InterproceduralNode ?? e.Site,
                        captacity: 100);
                foreach (var group in groupsOfAwaitedEvents)
                {
                    // A group with a single event is never reported.
                    if (group.Count <= 1)
                    {
                        continue;
                    }
                    foreach (var lst in PositionGroups(group))
                    {
                        results.AppendError(this, lst, AnalyzerResources.V3209Message);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the events by the span of their argument node or await, then splits them into node
        /// lists, one error per list. A new list starts only when the current list already holds
        /// positionGroupCount nodes and the event is not the last one. With the default of 4, six
        /// direct awaits give lists of 4 and 2 nodes, while five give a single list of 5. An
        /// interprocedural event adds two nodes.
        /// </summary>
        private static List<List<SyntaxNode>> PositionGroups(
            List<AwaitedAwaitableEvent> evGroup,
            int positionGroupCount = 4)
        {
            // Starting with one empty list keeps Last() valid.
            List<List<SyntaxNode>> result = new List<List<SyntaxNode>>
                {new List<SyntaxNode>()};
            var index = 0;
            foreach (var ev in evGroup.OrderBy((ev) => ev.InterproceduralNode?.Span ?? ev.Site.Span))
            {
                if (result.Last().Count >= positionGroupCount && index < evGroup.Count - 1)
                {
                    result.Add(new List<SyntaxNode>());
                }
                var series = result.Last();
                if (ev.InterproceduralNode != null)
                {
                    series.Add(ev.InterproceduralNode);
                }
                series.Add(ev.Site);
                index++;
            }

            return result;
        }

        #region Auxiliary methods

        /// <summary>
        /// Only blocks whose parent kind passes IsDeclaration, or a local function, reset the
        /// state. Other blocks, such as loop bodies, return here, so their events build up in the
        /// enclosing body's lists.
        /// </summary>
        private void ApplyRule (BlockSyntax node, SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
        {
            var blockParent = node.Parent.Kind();
            if (!blockParent.IsDeclaration() && blockParent != SyntaxKind.LocalFunctionStatement)
            {
                return;
            }

            // The handler reads the dictionary at the moment it fires, not at the moment it is
            // subscribed.
            visitInfo.AfterNodeVisit += (_, e) =>
            {
                this.AppendErrorsIfNecessary(results, e);
            };

            // Clearing stops events from the body visited before this one from being grouped with
            // events from this one.
            _awaitableObjectsAndRelevantAwaitedEvents.Clear();
        }

        private void CollectInterproceduralEvents(ExpressionSyntax node, SemanticModelAdapter model,
            VisitInfo visitInfo, AnalysisResults results)
        {
            var argumentExpressions = node.GetArgumentExpressions(model, false);
            if (argumentExpressions.Count == 0)
            {
                return;
            }

            // Virtual values are computed once for the node, under the walker's timeout token, and
            // then used for every argument.
            var cancellationToken = visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken;
            var virtualValuesContainer = VirtualValuesFinder
                .Create(model, visitInfo.ParentContainer, node, cancellationToken)
                .GetVirtualValuesContainer(node);

            foreach (var arg in argumentExpressions)
            {
                var virtualValues = model.GetAnnotatedValuesFromArgument(
                    virtualValuesContainer,
                    node,
                    arg,
                    cancellationToken
                ).OfType<ReferenceVirtualValue>();
                // An argument counts only if its reference values carry an
                // AwaitedUnityAwatableObject annotation.
                var awaidAwaitableObjects = virtualValues.SelectMany(
                    (vv) => vv.FindAnnotations(UtilizationEventType.AwaitedUnityAwatableObject));
                if (awaidAwaitableObjects == null || !awaidAwaitableObjects.Any())
                {
                    continue;
                }

                // Every awaited annotation is added to the list of every origin, so two origins
                // and three annotations give three events per list. This path has no 100-entry
                // cap.
                var relevantAwaitableObjects = virtualValues.SelectMany(
                    (vv) => vv.FindAnnotations(OriginType.Value));
                foreach (var awObj in relevantAwaitableObjects)
                {
                    if (!_awaitableObjectsAndRelevantAwaitedEvents.ContainsKey(awObj.Site))
                    {
                        _awaitableObjectsAndRelevantAwaitedEvents.Add(awObj.Site, new List<AwaitedAwaitableEvent>());
                    }
                    foreach (var awaidAwaitableObject in awaidAwaitableObjects)
                    {
                        // The cast uses as, so Site is null when the annotation site is not an
                        // await expression.
                        _awaitableObjectsAndRelevantAwaitedEvents[awObj.Site].Add(
                            new AwaitedAwaitableEvent
                            {
                                InterproceduralNode = arg,
                                Site = awaidAwaitableObject.Site as AwaitExpressionSyntax
                            });
                    }
                }
            }
        }

        #endregion
    }
}
