/*
 * Finds lambdas and anonymous methods in frequently executed code that capture outer variables,
 * and reports them as an optimization issue. The base class calls the visit methods only for
 * frequent code; they drop some lambda captures, then record a LambdaUsageEvent with an estimated
 * frequency in RuleIssues. ApplyRule sums those frequencies, turns the sum into a level and
 * reports the three most frequent sites with their captured names. ApplyRuleInterprocedurally does
 * the same for each call of a method that holds such lambdas, weighting by call frequency. Level
 * reads _level, so TryGetLevel must run before each error is appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;


using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V4003CSharpRule : FrequentlyExecutedCodeRuleBase<LambdaUsageEvent>, ISingleErrorCodeRule
    {
        /// <summary>
        /// Matched by method name only, and only when the invoked method has no declaring syntax in
        /// source; lambdas passed as arguments to these calls are not reported.
        /// </summary>
        private readonly string[] DifficultToImplementLinqMethods = new string[]
        {
            "Sort",
            "OrderBy",
            "GroupBy",
            "GroupJoin",
            "ThenBy",
            "ThenByDescending",
            "OrderByDescending"
        };

        public string ErrorCode => "V4003";
        /// <summary>
        /// Holds whatever TryGetLevel last wrote to _level, including 0 after a rejected frequency.
        /// </summary>
        public uint Level => _level;
        public uint CWEId => 0;

        public AnalyzerType AnalyzerType => AnalyzerType.Optimization;

        private uint _level;

        protected override void VisitSimpleLambdaExpressionIfFrequent(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            SimpleLambdaExpressionSyntax node,
            AnalysisResults results
        )
        {
            // A lambda passed straight to one of the listed sort or group methods is skipped
            // before its captures are checked.
            if (IsUnoptimizableCapturingUsage(model, node))
                return;

            ProcessLambdaExpression(model, node, results);
        }

        protected override void VisitParenthesizedLambdaExpressionIfFrequent(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ParenthesizedLambdaExpressionSyntax node,
            AnalysisResults results)
        {
            if (IsUnoptimizableCapturingUsage(model, node))
                return;

            ProcessLambdaExpression(model, node, results);
        }

        protected override void VisitAnonymousMethodExpressionIfFrequent(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            AnonymousMethodExpressionSyntax node,
            AnalysisResults results
        )
        {
            // Anonymous methods skip the IsUnoptimizableCapturingUsage check, so they are recorded
            // even when passed to the listed methods.
            ProcessLambdaExpression(model, node, results);
        }

        private void ProcessLambdaExpression(SemanticModelAdapter model, SyntaxNode lambda, AnalysisResults results)
        {
            // Null means no data flow was available or nothing outside the lambda is captured, so
            // nothing is recorded.
            var capturedSymbols = GetCapturedSymbols(model, lambda);
            if (capturedSymbols is null)
                return;

            if (IsLocalStateDependentLambdaToReturn(lambda, capturedSymbols))
                return;

            AppendIssue(lambda, capturedSymbols, model);
        }

        protected override bool IsAppropriateEvent(IEvent @event, SemanticModelAdapter model)
        {
            return @event is LambdaUsageEvent;
        }

        protected override void ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
        {
            if (RuleIssues.Count == 0)
                return;

            // For example, three issues of frequency 0.1 sum to 0.3, which is above 0.25 and gives
            // level 3.
            var allFrequency = RuleIssues.Select(issue => issue.LocalEventFrequency).Sum();
            
            if (TryGetLevel(allFrequency, out _level))
            {
                // Both following lines enumerate this lazy query again; the stable descending
                // order gives the same three issues each time.
                var exampleIssues = RuleIssues.OrderByDescending(issue => issue.LocalEventFrequency).Take(3);
                var sites = exampleIssues.Select(issue => issue.Site).ToList();
                // Names are deduplicated across the three issues, so two variables with the same
                // name appear once.
                var variables = exampleIssues.SelectMany(issue => issue.CapturedSymbols.Select(symbol => symbol.Name)).ToHashSet();

                AppendError(sites, variables, results);
            }
        }

        private bool TryGetLevel(float allFrequency, out uint level)
        {
            level = 0;

            // A sum of 0.25 or less is not reported; above 7 gives level 1, above 3 up to 7 gives
            // level 2, and the rest gives level 3. For example, 5 gives level 2.
            if (allFrequency <= 0.25)
                return false;
            else if (allFrequency > 7)
                level = 1;
            else if (allFrequency > 3)
                level = 2;
            else
                level = 3;

            return true;
        }
        
        protected override void ApplyRuleInterprocedurally(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            AnalysisResults results
        )
        {
            foreach (var item in NodesWithInterproceduralEvents)
            {
                // Calls whose target is declared as a local function are skipped here.
                if (!(item.InterproceduralNode is InvocationExpressionSyntax invocation &&
                      invocation.GetDeclaringSyntax(model) is LocalFunctionStatementSyntax))
                {
                    // Applies the same filters as the two lambda visitors and
                    // ProcessLambdaExpression; captured symbols are computed twice per event.
                    var events = item.Events.Where(@event => !IsUnoptimizableCapturingUsage(model, @event.Site)
                                                             && GetCapturedSymbols(model, @event.Site) is not null
                                                             && !IsLocalStateDependentLambdaToReturn(@event.Site, GetCapturedSymbols(model, @event.Site)))
                                            .OfType<OptimizationEvent>();

                    // Each event frequency is scaled by how often the calling node runs; events of
                    // 0.5 and 1.0 at a node of frequency 4 give 6, which is level 2.
                    var localFrequency = events.Select(ev => ev.GlobalEventFrequency * item.InterproceduralNodeFrequency).Sum();

                    if (events.Any() && TryGetLevel(localFrequency, out _level))
                    {
                        var calledFromSites = events.OrderByDescending(ev => ev.GlobalEventFrequency)
                                                    .Take(3)
                                                    .Select(ev => ev.Site)
                                                    .ToList();

                        // The calling node comes first, followed by up to three lambda sites, most
                        // frequent first.
                        var errorSites = new List<SyntaxNode>(1 + calledFromSites.Count) { item.InterproceduralNode };
                        errorSites.AddRange(calledFromSites);

                        results.AppendError(this,
                                            errorSites,
                                            string.Format(AnalyzerResources.V4003MessageInterprocedural, item.InterprocNodeKindAsString),
                                            string.Format(AnalyzerResources.V4003MessageInterproceduralVerbose, item.InterprocNodeName, item.InterprocNodeKindAsString),
                                            Level,
                                            verboseMessageTemplate: AnalyzerResources.V4003MessageInterproceduralVerbose);
                    }
                }
            }
        }

        private void AppendError(List<SyntaxNode> sites, HashSet<string> variables, AnalysisResults results)
        {
            // No error is appended without at least one captured variable name.
            if (variables.Count == 0)
                return;
            
            results.AppendError(
                this,
                sites,
                AnalyzerResources.V4003Message,
                string.Format(AnalyzerResources.V4003MessageVerbose,
                              string.Join(", ", variables.Select(s => $"'{s}'")),
                              variables.Count == 1 ? "variable" : "variables"),
                Level,
                verboseMessageTemplate: AnalyzerResources.V4003MessageVerbose);
        }

        private IEnumerable<ISymbol> GetCapturedSymbols(SemanticModelAdapter model, SyntaxNode site)
        {
            var dataFlow = model.AnalyzeDataFlow(site);
            if (dataFlow is null)
                return null;

            // Variables declared inside the site, such as a nested lambda capturing the lambda's
            // own locals, are removed. Except is lazy and runs again on each enumeration.
            var capturedSymbols = dataFlow.CapturedInside
                                          .Except(dataFlow.VariablesDeclared);

            if (!capturedSymbols.Any())
                return null;

            return capturedSymbols;
        }

        private bool IsLocalStateDependentLambdaToReturn(SyntaxNode lambda, IEnumerable<ISymbol> capturedSymbols)
        {
            // Parentheses are skipped, so "return (x => x + y);" counts as returned.
            if (lambda.ParentSkippingParenthesized() is ReturnStatementSyntax)
            {
                // A returned lambda that captures only this is still reported.
                if (capturedSymbols.Any(symbol => symbol.Kind == SymbolKind.Local ||
                                                 (symbol is IParameterSymbol parameter && parameter.IsThis == false)))
                    return true;
            }

            return false;
        }

        private void AppendIssue(SyntaxNode node, IEnumerable<ISymbol> capturedSymbols, SemanticModelAdapter model)
        {
            // Frequency is estimated once, when the issue is recorded.
            RuleIssues.Add(new LambdaUsageEvent(node, EstimateFrequency(node, model), capturedSymbols));
        }

        private bool IsUnoptimizableCapturingUsage(SemanticModelAdapter model, SyntaxNode node)
        {
            // Only a lambda that is itself an argument, apart from parentheses, can be skipped.
            if (node.ParentSkippingParenthesized() is ArgumentSyntax argument)
            {
                if (argument.UpTo<ArgumentListSyntax>().Parent is InvocationExpressionSyntax invocationExpression)
                {
                    var symbol = model.GetSymbol(invocationExpression);

                    // A null symbol makes this comparison false, so unresolved calls are never
                    // skipped; only symbols with no declaring syntax reach the name check.
                    if (symbol?.DeclaringSyntaxReferences.Any() == false)
                    {
                        return DifficultToImplementLinqMethods.Contains(invocationExpression.GetMethodName());
                    }
                }
            }

            return false;
        }
    }
}
