using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public static partial class VirtualValuesUtils
    {
        /// <summary>
        /// How deep calls inside a callee are followed for their events.
        /// </summary>
        private const int InterproceduralEventsDepth = 3;

        /// <summary>
        /// The events that what the expression calls (a method, constructor or property getter in
        /// the analyzed sources) raises when it runs: string concatenations into a string, lambdas
        /// capturing outer state, allocating casts, Unity thread switches (awaited) and uses of the
        /// Unity API in its body, and those of the calls it makes in turn. Each event keeps its site in the callee and has the call as its originating node.
        /// </summary>
        public static HashSet<IEvent> FindInterproceduralEvents(SyntaxNode node, SemanticModelAdapter model,
            VirtualValuesContainer container, CancellationToken cancellationToken)
        {
            var events = new HashSet<IEvent>();
            CollectCalleeEvents(node, model, events, new HashSet<SyntaxNode>(), InterproceduralEventsDepth, cancellationToken);

            foreach (var @event in events)
                @event.OriginatingNode = node;

            return events;
        }

        private static void CollectCalleeEvents(SyntaxNode call, SemanticModelAdapter model, HashSet<IEvent> events,
            HashSet<SyntaxNode> visitedBodies, int depth, CancellationToken cancellationToken)
        {
            if (depth == 0)
                return;

            var body = GetBodyForExpression(model, call, false, out _, out _, out _);
            if (body == null || !visitedBodies.Add(body))
                return;

            foreach (var site in body.DescendantNodesAndSelf())
            {
                cancellationToken.ThrowIfCancellationRequested();

                switch (site)
                {
                    case AssignmentExpressionSyntax assignment when IsStringConcatenation(model, assignment):
                        events.Add(new StringConcatinationEvent(assignment, 1));
                        break;
                    case AnonymousFunctionExpressionSyntax lambda when CapturesOuterState(model, lambda):
                        events.Add(new LambdaUsageEvent(lambda, 1));
                        break;
                    case InvocationExpressionSyntax invocation:
                        var method = model.GetSymbol(invocation) as IMethodSymbol;
                        AllocCastEvent.AppendIfNecessary(method, swapName => events.Add(new AllocCastEvent(invocation, 1, swapName)));
                        if (invocation.ParentSkippingParenthesized() is AwaitExpressionSyntax)
                            SwitchingThreadInAsyncUnityCodeEvent.AppendIfNecessary(method,
                                kind => events.Add(new SwitchingThreadInAsyncUnityCodeEvent(invocation, kind)));
                        UsingPotentialThreadUnsafeUnityAPIEvent.AppendIfNecessary(invocation, model,
                            () => events.Add(new UsingPotentialThreadUnsafeUnityAPIEvent(invocation)));
                        CollectCalleeEvents(invocation, model, events, visitedBodies, depth - 1, cancellationToken);
                        break;
                    case MemberAccessExpressionSyntax access when model.GetSymbol(access) is IPropertySymbol:
                        UsingPotentialThreadUnsafeUnityAPIEvent.AppendIfNecessary(access, model,
                            () => events.Add(new UsingPotentialThreadUnsafeUnityAPIEvent(access)));
                        break;
                    case ObjectCreationExpressionSyntax creation:
                        UsingPotentialThreadUnsafeUnityAPIEvent.AppendIfNecessary(creation, model,
                            () => events.Add(new UsingPotentialThreadUnsafeUnityAPIEvent(creation)));
                        CollectCalleeEvents(creation, model, events, visitedBodies, depth - 1, cancellationToken);
                        break;
                }
            }
        }

        /// <summary>
        /// s += x, or s = ... + s + ..., into a string.
        /// </summary>
        private static bool IsStringConcatenation(SemanticModelAdapter model, AssignmentExpressionSyntax assignment)
        {
            if (model.GetTypeSymbol(assignment.Left)?.SpecialType != SpecialType.System_String)
                return false;

            if (assignment.IsKind(SyntaxKind.AddAssignmentExpression))
                return true;

            var target = model.GetSymbol(assignment.Left);
            var right = assignment.Right.SkipParenthesize();
            return assignment.IsKind(SyntaxKind.SimpleAssignmentExpression) && target != null
                && right.IsKind(SyntaxKind.AddExpression)
                && right.DescendantNodes().OfType<ExpressionSyntax>()
                    .Any(operand => SymbolEqualityComparer.Default.Equals(model.GetSymbol(operand), target));
        }

        private static bool CapturesOuterState(SemanticModelAdapter model, AnonymousFunctionExpressionSyntax lambda)
        {
            var dataFlow = model.AnalyzeDataFlow(lambda);
            return dataFlow != null && dataFlow.CapturedInside.Except(dataFlow.VariablesDeclared).Any();
        }
    }
}
