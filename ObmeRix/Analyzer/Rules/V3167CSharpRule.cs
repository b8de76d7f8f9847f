/*
 * Warns about CancellationToken parameters that a method or local function never uses. Both
 * visitor entry points pick the block or expression body and pass the parameter list to
 * ApplyRuleToFunction, and methods that are virtual, overrides or interface implementations are
 * not checked. ApplyRuleToFunction skips bodies in code marked as unit tests, bodies that are only
 * a throw, and bodies whose invocations are all allowed. It then reports each remaining
 * non-discard token parameter that usage analysis flags.
 */
using System;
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
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3167CSharpRule : ISingleErrorCodeRule, IVisitMethodDeclarationRule, IVisitLocalFunctionStatementRule
    {
        private readonly Type _cancellationTokenType = typeof(CancellationToken);

        private const string DiscardSymbol = "_";

        /// <summary>
        /// These (type, method name) pairs, here only Task.FromResult, are calls that by themselves
        /// do not make a body eligible for the check.
        /// </summary>
        private (Type, string)[] _allowedMethods =
        {
            (typeof(Task), nameof(Task.FromResult))
        };

        public string ErrorCode => "V3167";

        public uint Level => 3;

        public uint CWEId => 0;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public void VisitLocalFunctionStatement(SemanticModelAdapter model, VisitInfo visitInfo, LocalFunctionStatementSyntax localFunctionStatement, AnalysisResults results)
        {
            // Body is null for an expression-bodied local function, so the arrow clause is used
            // instead; if both are null, ApplyRuleToFunction returns without reporting.
            var functionBody = (CSharpSyntaxNode)localFunctionStatement.Body ?? localFunctionStatement.ExpressionBody;

            ApplyRuleToFunction(
                model,
                localFunctionStatement.ParameterList.Parameters,
                functionBody,
                results
            );
        }

        public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax methodDeclaration, AnalysisResults results)
        {
            if (methodDeclaration.IsVirtual(model) || methodDeclaration.IsOverrideOrImplementationForInterface(model))
                return;

            var functionBody = (CSharpSyntaxNode)methodDeclaration.Body ?? methodDeclaration.ExpressionBody;

            ApplyRuleToFunction(
                model,
                methodDeclaration.ParameterList.Parameters,
                functionBody,
                results
            );
        }

        private void ApplyRuleToFunction(SemanticModelAdapter model, IEnumerable<ParameterSyntax> parametersNodes, CSharpSyntaxNode functionBody, AnalysisResults results, uint? level = null)
        {
            if (parametersNodes == null || functionBody is null)
                return;

            // Where is evaluated lazily, so these type lookups run only once the early-exit checks
            // below have passed; parameters named with the discard are excluded.
            var parameterNodesFiltered = parametersNodes.Where(parameterNode => TypeUtils.AreTypesEqual(model.GetTypeSymbol(parameterNode), _cancellationTokenType)
                && parameterNode.Identifier.ValueText != DiscardSymbol);

            if (functionBody.IsInsideUnitTestMarked(model))
                return;

            // A null result for an unrecognised body kind also stops the check here, just like a
            // body such as { throw new NotImplementedException(); }, which returns true.
            if (DoesFunctionContainOnlyThrow(functionBody) != false)
                return;

            // Analysis continues only if at least one invocation is not confirmed as allowed, so a
            // body containing no invocations at all is skipped too.
            if (DoesFunctionContainInvocationsOtherThanAllowed(model, functionBody))
                return;

            // Both shown callers omit level, so Level (3) is what gets reported.
            if (level.HasValue == false)
                level = Level;

            foreach (var parameterNode in parameterNodesFiltered)
            {
                // A true result reports the parameter, while a null result is taken as false, so
                // usage that cannot be determined produces no warning.
                var notUsed = SyntaxNodeUtils.AnalyzeUsageValueInBlock(
                    model,
                    parameterNode,
                    functionBody,
                    SyntaxNodeUtils.UsageAnalysisOptions.ReadWriteValue,
                    SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways) ?? false;

                if (notUsed)
                {
                    results.AppendError(this, parameterNode, message: AnalyzerResources.V3167Message, verboseMessage: "", verboseMessageTemplate: "", level: level);
                }
            }
        }

        private bool? DoesFunctionContainOnlyThrow(CSharpSyntaxNode functionBody)
        {
            switch (functionBody)
            {
                case BlockSyntax block:
                    // Only a block of exactly one throw statement counts, so a throw preceded by
                    // other statements gives false.
                    return block.Statements.Count == 1 && block.Statements[0] is ThrowStatementSyntax;
                case ArrowExpressionClauseSyntax arrowExpressionClause:
                    return arrowExpressionClause.Expression is ThrowExpressionSyntax;
                case ExpressionSyntax expression:
                    return expression is ThrowExpressionSyntax;
                default:
                    return null;
            }
        }

        private bool DoesFunctionContainInvocationsOtherThanAllowed(SemanticModelAdapter model, CSharpSyntaxNode functionBody)
        {
            foreach (InvocationExpressionSyntax invocation in functionBody.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>())
            {
                // A null answer, as for an unresolved callee, is treated the same as false, so the
                // method returns false immediately.
                bool? isMethodAllowed = invocation.IsCalleeMethodAnyOf(model, _allowedMethods);
                if (isMethodAllowed != true)
                    return false;
            }

            return true;
        }
    }
}
