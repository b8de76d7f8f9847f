/*
 * Flags writes to shared state inside a Parallel.For or Parallel.ForEach body. For each invocation
 * it confirms the target method and picks the body lambda from the arguments. It then walks the
 * lambda's block and builds a per-name record of reads and writes for fields, locals, parameters
 * and trivial properties. A lock pass drops names whose writes and reads all sit inside one lock
 * statement. The final pass reports, once per name, the first suspicious write to a captured
 * variable that is both read and written, with simple assignments checked by
 * IsAssignedValueMutable.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3190CSharpRule : ISingleErrorCodeRule, IRule, IRuleInfo, IVisitInvocationExpressionRule
    {
        public string ErrorCode => "V3190";

        public uint Level => 1u;

        public uint CWEId => 821u;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            if (!IsParallelLoop(node, model))
                return;

            AnalyzeParallelLoop(model, node, results);
        }

        private void AnalyzeParallelLoop(SemanticModelAdapter model, InvocationExpressionSyntax invocation, AnalysisResults results)
        {
            // Keyed by normalized source text, so x and obj.x get separate entries, while
            // same-named locals from different scopes in the body share one entry.
            var variables = new Dictionary<string, VariableInfo>();

            var arguments = invocation.ArgumentList.Arguments;
            var lambdas = new List<LambdaExpressionSyntax>(arguments.Count);
            foreach (var argument in arguments)
            {
                if (argument.Expression is LambdaExpressionSyntax lambda)
                    lambdas.Add(lambda);
            }

            // The body is chosen by lambda count: with one lambda it is the body, with two the
            // last is taken, and with three the middle one. Zero or four and more lambdas leave it
            // null and end the analysis. For example, For(0, n, () => init, (i, st, s) => body, s
            // => done) yields lambdas[1], the middle lambda.
            LambdaExpressionSyntax loopBody;
            switch (lambdas.Count)
            {
                case 1:
                    loopBody = lambdas[0];
                    break;
                case 2:
                    loopBody = lambdas[lambdas.Count - 1];
                    break;
                case 3:
                    loopBody = lambdas[1];
                    break;
                default:
                    loopBody = null;
                    break;
            }

            // Expression-bodied lambdas have no Block and are not analyzed.
            if (loopBody?.Block == null)
                return;

            // The predicate stops descent at blocks, so only the lambda's own parameters are
            // seeded, not those of lambdas nested in the body, and the first of any duplicate name
            // wins. Each gets a rewrite at its declaration but IsCaptured stays false, so it is
            // never reported itself. A right-hand side naming it still counts as mutable in
            // IsAssignedValueMutable, because that rewrite is not an assignment.
            foreach (var parameter in loopBody.DescendantNodes(node => !(node is BlockSyntax)).OfType<ParameterSyntax>())
            {
                var parameterInfo = new VariableInfo();
                parameterInfo.Rewrites.Add((parameter, 1u));
                string parameterName = parameter.GetNormalizedText();
                if (!variables.ContainsKey(parameterName))
                    variables.Add(parameterName, parameterInfo);
            }

            // An identifier inside a member access is lifted to that access. In a chain such as
            // a.b.c only the outermost access is kept. Accesses containing a call and names being
            // invoked are skipped.
            foreach (var identifier in loopBody.Block.DescendantNodes().OfType<IdentifierNameSyntax>())
            {
                SyntaxNode node = identifier;
                if (node.ParentSkippingParenthesized() is MemberAccessExpressionSyntax)
                {
                    node = node.Parent;
                    if (node.ParentSkippingParenthesized() is MemberAccessExpressionSyntax
                        || node.DescendantNodes().OfType<InvocationExpressionSyntax>().Any())
                        continue;
                }

                if (node.ParentSkippingParenthesized() is InvocationExpressionSyntax)
                    continue;

                ISymbol symbol = model.GetSymbol(node);
                if (symbol == null)
                    continue;

                SymbolKind kind = symbol.Kind;
                // A property passes only when TypeUtils treats it as trivial, and a null answer
                // counts as not trivial.
                if (kind != SymbolKind.Field && kind != SymbolKind.Local && kind != SymbolKind.Parameter)
                {
                    if (kind != SymbolKind.Property)
                        continue;

                    if (!TypeUtils.IsTrivialProperty(model, symbol as IPropertySymbol, false).GetValueOrDefault())
                        continue;
                }

                string name = node.GetNormalizedText();
                if (!variables.TryGetValue(name, out VariableInfo info))
                {
                    // For a member access the capture check uses the first identifier found below
                    // it, for obj.Field the local obj, while Kind still comes from the full
                    // access. A null symbol here ends the whole analysis, not just this name.
                    if (node is MemberAccessExpressionSyntax)
                    {
                        var firstIdentifier = node.DescendantNodes().OfType<IdentifierNameSyntax>().FirstOrDefault();
                        if (firstIdentifier == null)
                            continue;

                        symbol = model.GetSymbol(firstIdentifier);
                        if (symbol == null)
                            return;
                    }

                    info = new VariableInfo();
                    variables.Add(name, info);

                    // Kind only feeds the message text. Implicit parameters such as a setter's
                    // value read as parameter, while locals and declared parameters both read as
                    // variable.
                    switch (kind)
                    {
                        case SymbolKind.Field:
                            info.Kind = "field";
                            break;
                        case SymbolKind.Property:
                            info.Kind = "property";
                            break;
                        case SymbolKind.Parameter when symbol.IsImplicitlyDeclared:
                            info.Kind = "parameter";
                            break;
                        default:
                            info.Kind = "variable";
                            break;
                    }

                    info.IsCaptured = IsVariableCaptured(symbol, invocation.SpanStart);
                }

                // The same usage analysis runs twice on one expression, once looking for a read
                // and once for a write, and either result may be null.
                SyntaxNodeUtils.AnalyzeUsageValueInBlock(model, node, VirtualValuesUtils.GetFullExpression(node, true, true), out SyntaxNode readUsage, SyntaxNodeUtils.UsageAnalysisOptions.ReadValue);
                SyntaxNodeUtils.AnalyzeUsageValueInBlock(model, node, VirtualValuesUtils.GetFullExpression(node, true, true), out SyntaxNode writeUsage, SyntaxNodeUtils.UsageAnalysisOptions.WriteValue);

                if (readUsage != null)
                    info.Usages.Add(readUsage);

                if (writeUsage == null)
                    continue;

                // Ordinary writes get level 1. A write through an argument counts only for out, at
                // level 2, and ref or plain arguments are ignored.
                uint level = 1u;
                if (writeUsage is ArgumentSyntax argument)
                {
                    if (!argument.RefKindKeyword.IsKind(SyntaxKind.OutKeyword))
                        continue;

                    level = 2u;
                }

                info.Rewrites.Add((writeUsage, level));

                // A compound assignment such as total += x also reads the variable, so when no
                // separate read was found it is stored as a usage, which keeps the variable
                // eligible for reporting.
                if (readUsage == null
                    && writeUsage is AssignmentExpressionSyntax assignment
                    && assignment.Kind() != SyntaxKind.SimpleAssignmentExpression
                    && SyntaxNodeUtils.AreNodesTheSameVariable(model, node, assignment.Left, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true))
                {
                    info.Usages.Add(assignment);
                }
            }

            // A variable is cleared only when a single lock statement encloses all of its rewrites
            // and all of its usages, and the null Usages list then makes the final pass skip it.
            // Writes split across two different locks leave it in place.
            foreach (var lockStatement in invocation.DescendantNodes().OfType<LockStatementSyntax>())
            {
                foreach (var variable in variables)
                {
                    if (!variable.Value.Rewrites.All(rewrite => lockStatement.Contains(rewrite.Item1)))
                        continue;

                    var usages = variable.Value.Usages;
                    if (usages != null && usages.All(lockStatement.Contains))
                        variable.Value.Usages = null;
                }
            }

            foreach (var variable in variables)
            {
                VariableInfo info = variable.Value;
                // Only variables that are written, captured per IsVariableCaptured, read somewhere
                // in the body and not cleared by the lock pass are reported.
                if (info.IsImmutable || !info.IsCaptured || info.Usages == null || info.Usages.Count == 0)
                    continue;

                foreach (var (rewrite, level) in info.Rewrites)
                {
                    bool isSuspicious;
                    // A plain assignment is suspicious only when its value may vary, so x = 5 is
                    // skipped. Any other write, such as a compound assignment or an out argument,
                    // always counts.
                    if (rewrite is AssignmentExpressionSyntax assignment && assignment.IsKind(SyntaxKind.SimpleAssignmentExpression))
                        isSuspicious = IsAssignedValueMutable(assignment, model, variables);
                    else
                        isSuspicious = true;

                    if (!isSuspicious)
                        continue;

                    // The level becomes 2 when IsInLambda places the rewrite in the loop body;
                    // otherwise it keeps the level stored with the rewrite.
                    results.AppendError(this,
                                        rewrite,
                                        string.Format(AnalyzerResources.V3190Message, info.Kind),
                                        string.Format(AnalyzerResources.V3190MessageVerbose, variable.Key, info.Kind),
                                        rewrite.IsInLambda(loopBody) ? 2u : level,
                                        CWEId,
                                        AnalyzerResources.V3190MessageVerbose,
                                        new[] { "SEC-SYNCHRONIZATION" });
                    // Only the first suspicious rewrite of each variable is reported.
                    break;
                }
            }
        }

        /// <summary>
        /// Constants are fixed, interpolated strings vary, and a right side with no symbol counts
        /// as fixed. A symbol that is not a field, local, parameter or property, or a name missing
        /// from the dictionary, counts as varying. A recorded name with no rewrites is fixed;
        /// otherwise its rewrites are followed. For a = b where b's only rewrite is b = 5, the
        /// result is false, while any non-assignment rewrite of b gives true. The visited set ends
        /// cycles such as a = b; b = a by returning false on the revisit.
        /// </summary>
        private bool IsAssignedValueMutable(AssignmentExpressionSyntax assignment, SemanticModelAdapter model, Dictionary<string, VariableInfo> variableInfos, HashSet<SyntaxNode> visited = null)
        {
            visited = visited ?? new HashSet<SyntaxNode>();
            if (!visited.Add(assignment))
                return false;

            if (model.GetConstantValue(assignment.Right, default(CancellationToken)).HasValue)
                return false;

            if (assignment.Right is InterpolatedStringExpressionSyntax)
                return true;

            ISymbol symbol = model.GetSymbol(assignment.Right);
            if (symbol == null)
                return false;

            bool isVariable;
            switch (symbol.Kind)
            {
                case SymbolKind.Field:
                case SymbolKind.Local:
                case SymbolKind.Parameter:
                case SymbolKind.Property:
                    isVariable = true;
                    break;
                default:
                    isVariable = false;
                    break;
            }

            if (!isVariable || !variableInfos.TryGetValue(assignment.Right.GetNormalizedText(), out VariableInfo info))
                return true;

            if (info.IsImmutable)
                return false;

            foreach (var (rewrite, _) in info.Rewrites)
            {
                if (rewrite is AssignmentExpressionSyntax rewriteAssignment && rewriteAssignment.IsKind(SyntaxKind.SimpleAssignmentExpression))
                {
                    if (IsAssignedValueMutable(rewriteAssignment, model, variableInfos, visited))
                        return true;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsParallelLoop(InvocationExpressionSyntax invocation, SemanticModelAdapter model)
        {
            return model.TryGetSymbol<IMethodSymbol>(invocation, out var method)
                   && (TypeUtils.AreMethodsEqual(method, typeof(Parallel), "For")
                       || TypeUtils.AreMethodsEqual(method, typeof(Parallel), "ForEach"));
        }

        /// <summary>
        /// Fields, properties and any other non-local symbols count as captured. An implicit
        /// parameter counts only when named value, as in a property setter. Otherwise its single
        /// declaration must start before the call: a local declared at offset 40 with the loop call
        /// at 120 gives 120 &gt; 40, true. Locals declared inside the lambda start after the call
        /// and give false, and zero or several declarations also give false.
        /// </summary>
        private bool IsVariableCaptured(ISymbol variableSymbol, int parallelLoopInvocationSpanStart)
        {
            if (variableSymbol.Kind != SymbolKind.Local && variableSymbol.Kind != SymbolKind.Parameter)
                return true;

            if (variableSymbol.IsImplicitlyDeclared && variableSymbol.Kind == SymbolKind.Parameter)
                return variableSymbol.Name == "value";

            if (variableSymbol.DeclaringSyntaxReferences.Length != 1)
                return false;

            return parallelLoopInvocationSpanStart > variableSymbol.DeclaringSyntaxReferences[0].Span.Start;
        }

        /// <summary>
        /// Per-name record built by AnalyzeParallelLoop. Usages holds reads and becomes null once a
        /// lock covers the variable. Rewrites pairs each write node with its report level.
        /// IsImmutable only means that no write was recorded.
        /// </summary>
        private class VariableInfo
        {
            public bool IsImmutable => Rewrites.Count == 0;

            public bool IsCaptured { get; set; }

            public string Kind { get; set; }

            public List<SyntaxNode> Usages { get; set; } = new List<SyntaxNode>();

            public List<(SyntaxNode, uint)> Rewrites { get; set; } = new List<(SyntaxNode, uint)>();
        }
    }
}
