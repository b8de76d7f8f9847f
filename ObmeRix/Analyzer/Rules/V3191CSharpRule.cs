/*
 * Reports a collection that is iterated or queried while its tracked element count is exactly
 * zero. Foreach and deconstructing foreach statements pass their collection expression.
 * Invocations whose method annotation marks deferred or immediate collection processing pass their
 * receiver. All routes meet in ApplyRule, which filters by type and value origin before reporting.
 */
using System.Numerics;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3191CSharpRule : ISingleErrorCodeRule, IRule, IRuleInfo, IVisitForEachStatementRule, IVisitInvocationExpressionRule, IVisitForEachVariableStatementRule
    {
        public string ErrorCode => "V3191";

        public uint Level => 1u;

        public uint CWEId => 0u;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public void VisitForEachStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachStatementSyntax node, AnalysisResults results)
        {
            // A foreach over a call named Empty, such as Enumerable.Empty<T>(), is not checked.
            if (node.Expression is InvocationExpressionSyntax invocation && invocation.GetMethodName() == "Empty")
                return;

            ApplyRule(model, visitInfo, node.Expression, results, 1u, false);
        }

        public void VisitForEachVariableStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachVariableStatementSyntax node, AnalysisResults results)
        {
            ApplyRule(model, visitInfo, node.Expression, results, 1u, false);
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            var annotation = model.GetMethodAnnotation(node, true);
            if (annotation == null)
                return;

            // Deferred processing reports at level 2. Immediate processing reports at level 1,
            // except for Any, which gets level 2 and its own message. An annotation with both
            // flags makes both calls and can report the same receiver twice.
            if (annotation.DefferedCollectionProcessing)
                ApplyRule(model, visitInfo, SyntaxNodeUtils.GetCaller(node), results, 2u, false);

            if (annotation.ImmediateCollectionProcessing)
            {
                bool isAnyInvocation = node.GetMethodName() == "Any";
                ApplyRule(model, visitInfo, SyntaxNodeUtils.GetCaller(node), results, isAnyInvocation ? 2u : 1u, isAnyInvocation);
            }
        }

        /// <summary>
        /// The filters run in order. The type must come from a namespace whose name starts with
        /// System. The expression must not be a field or property. The type must be an IList or
        /// IEnumerable named List, Array or IEnumerable. The tracked value must not come from a
        /// transferred reference or an invocation result. Only a count known to be exactly zero
        /// reports, so an unknown or ranged count stays silent.
        /// </summary>
        private void ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax collectionNode, AnalysisResults results, uint level = 1u, bool isAnyInvocation = false)
        {
            if (collectionNode == null)
                return;

            ITypeSymbol type = model.GetTypeSymbol(collectionNode);
            INamespaceSymbol containingNamespace = type?.ContainingNamespace;
            if (containingNamespace == null || SymbolNameCache.GetCachedSymbolString(containingNamespace)?.StartsWith("System") != true)
                return;

            SymbolKind? symbolKind = model.GetSymbol(collectionNode)?.Kind;
            if (symbolKind == SymbolKind.Field || symbolKind == SymbolKind.Property)
                return;

            if (!VirtualValuesCountHelper.IsIList(model, type) && !VirtualValuesCountHelper.IsIEnumerable(model, type))
                return;

            string typeName = type.Name;
            if (typeName != "List" && typeName != "Array" && typeName != "IEnumerable")
                return;

            ReferenceVirtualValue collectionValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, collectionNode, true);
            if (collectionValue.ContainsAnnotation(OriginType.CollectionReferenceTransfered)
                || collectionValue.ContainsAnnotation(OriginType.Invocation))
                return;

            if (!collectionValue.Count.IsExactValue(BigInteger.Zero))
                return;

            // Any gets its own wording, and the verbose text inserts the collection's normalized
            // source text.
            string message = isAnyInvocation ? AnalyzerResources.V3191MessageAny : AnalyzerResources.V3191MessageCommon;
            string verboseMessage = isAnyInvocation ? AnalyzerResources.V3191MessageAnyVerbose : AnalyzerResources.V3191MessageCommonVerbose;
            results.AppendError(this,
                                collectionNode,
                                message,
                                string.Format(verboseMessage, collectionNode.GetNormalizedText()),
                                level,
                                null,
                                verboseMessage,
                                null);
        }
    }
}
