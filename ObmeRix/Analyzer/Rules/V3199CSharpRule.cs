/*
 * Flags element accesses whose index-from-end operand (^i) is known to be zero or negative, for
 * both plain and null-conditional indexing. Each visitor finds the indexed collection expression
 * and filters out indexers it treats as custom. It then passes the bracketed arguments to one
 * shared routine, which evaluates each ^ operand as an integer virtual value. A report is made
 * only when that value is a single value whose upper bound is at most zero. The CWE attached to
 * each report is picked per access by walking up the syntax tree from the collection.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using System;
using System.Linq;



using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// The index from end operator is used with a value that is zero or less...
    /// </summary>
    public class V3199CSharpRule : ISingleErrorCodeRule,
        IVisitElementAccessExpressionRule,
        IVisitElementBindingExpressionRule
    {
        /// <summary>
        /// Per-report CWE ids for a read through the index versus a write, chosen by GetCWEId.
        /// </summary>
        private const uint CWEArrayRead = 125u;
        private const uint CWEArrayWrite = 787u;

        public string ErrorCode => "V3199";
        public uint Level => 1u;
        /// <summary>
        /// The rule-level CWEId stays 0 because each report carries its own id from GetCWEId.
        /// </summary>
        public uint CWEId => 0u;
        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        /// <summary>
        /// collections[^i]
        /// </summary>
        public void VisitElementAccessExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ElementAccessExpressionSyntax node,
            AnalysisResults results)
        {
            // Non-array collections whose indexer does not resolve, or whose indexer symbol string
            // does not start with System, produce no report.
            if (IsCustomIndexer(node.Expression, node, model))
                return;

            ProcessArgumentList(
                model,
                node.Expression,
                node.ArgumentList,
                visitInfo.ParentContainer,
                results);
        }

        /// <summary>
        /// collections?[^i]
        /// </summary>
        public void VisitElementBindingExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ElementBindingExpressionSyntax node,
            AnalysisResults results)
        {
            // A binding node like ?[^i] holds no collection, so the nearest enclosing conditional
            // access whose WhenNotNull span contains this node supplies it; in x?[^0] that is x.
            var conditional = node.Ancestors().OfType<ConditionalAccessExpressionSyntax>()
                .FirstOrDefault(c => c.WhenNotNull.Span.Contains(node.Span));
            // With no such conditional access, nothing is checked.
            if (conditional == null || IsCustomIndexer(conditional.Expression, node, model))
                return;

            ProcessArgumentList(
                model,
                conditional.Expression,
                node.ArgumentList,
                visitInfo.ParentContainer,
                results);
        }

        private void ProcessArgumentList(
            SemanticModelAdapter model,
            ExpressionSyntax collection,
            BracketedArgumentListSyntax arguments,
            VisitInfoContainer container,
            AnalysisResults results)
        {
            foreach (var node in arguments.Arguments)
            {
                // Only arguments written directly as ^operand are checked; an Index held in a
                // variable or wrapped in parentheses is skipped.
                if (!(node.Expression is PrefixUnaryExpressionSyntax unaryExpression)
                    || !unaryExpression.IsKind(SyntaxKind.IndexExpression)
                    || !unaryExpression.OperatorToken.IsKind(SyntaxKind.CaretToken))
                    continue;

                var operand = unaryExpression.Operand;
                var virtualValue = VirtualValuesUtils.GetIntegerVirtualValue(model, container, operand);
                // The operand must evaluate to exactly one value with High at most 0: ^0 gives
                // High 0 and is reported, ^1 gives 1 and is skipped, and any operand with more
                // than one possible value is skipped.
                if (!virtualValue.IsSingleValue || virtualValue.GetRanges()[0].High > 0)
                    continue;

                var collectionName = collection.GetTokenName();
                // Without a token name for the collection the short message is used; otherwise the
                // verbose one receives the value and the name.
                var message = collectionName == null
                    ? AnalyzerResources.V3199Message
                    : string.Format(AnalyzerResources.V3199MessageVerbose
                        , virtualValue.GetRanges()[0].High, collection.GetTokenName());

                // One error is appended per offending argument, so an access with several ^
                // arguments can yield several reports.
                results.AppendError(
                        this,
                        node,
                        AnalyzerResources.V3199Message,
                        message,
                        verboseMessageTemplate: AnalyzerResources.V3199MessageVerbose,
                        cwe: GetCWEId(collection));
            }
        }

        private bool IsCustomIndexer(ExpressionSyntax collection, ExpressionSyntax indexer, SemanticModelAdapter model)
        {
            // Arrays are always treated as non-custom and go on to be checked.
            if (model.GetTypeSymbol(collection)?.Kind == SymbolKind.ArrayType)
                return false;

            // An indexer that cannot be resolved to a property symbol counts as custom and is
            // skipped.
            if (!model.TryGetSymbol<IPropertySymbol>(indexer, out var symbol))
                return true;

            // e.g. System.Data.DataRowCollection indexer
            if (symbol.IsIndexer && !symbol.GetCachedSymbolString().StartsWith("System"))
                return true;

            // Resolved property symbols that are not indexers also fall through to here and are
            // checked.
            return false;
        }

        static uint GetCWEId(SyntaxNode node)
        {
            // Climbs from the collection's parent to the first assignment, statement, type
            // declaration, member access, element access or element binding, or to the root.
            var analyzedNode = node.Parent;
            while (analyzedNode != null && !stopNodeFound(analyzedNode))
                analyzedNode = analyzedNode.Parent;

            // The write id is used only when the stop node is an assignment whose Left is this
            // exact collection node; every other case gets the read id.
            var cwe = (analyzedNode as AssignmentExpressionSyntax)?.Left == node ? CWEArrayWrite : CWEArrayRead;
            return cwe;

            bool stopNodeFound(SyntaxNode analyzedNode) =>
                analyzedNode is AssignmentExpressionSyntax ||
                analyzedNode is StatementSyntax ||
                analyzedNode is TypeDeclarationSyntax ||
                analyzedNode is MemberAccessExpressionSyntax ||
                analyzedNode is ElementAccessExpressionSyntax ||
                analyzedNode is ElementBindingExpressionSyntax ||
                false;
        }
    }
}
