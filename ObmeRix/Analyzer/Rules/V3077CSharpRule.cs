/*
 * Reports set, add and remove accessors whose bodies never refer to the value parameter. Property
 * and event visits both go through ApplyRuleV3077, which walks the accessor list and asks
 * ApplyRule about each set, add or remove accessor. ApplyRule writes that accessor's line through
 * its ref argument, and this becomes the reported position. It then runs a chain of exclusions and
 * returns true only when none applies: trivial bodies, throws, the virtual-value check, comments
 * naming value, preprocessor directives, and identifiers that are unresolved or are value.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Standalone;
using String = System.String;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3077CSharpRule : ISingleErrorCodeRule, IVisitPropertyDeclarationRule, IVisitEventDeclarationRule
    {
        public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;

        public string ErrorCode { get; } = "V3077";

        public uint Level { get; } = 2;

        public uint CWEId => 0;

        public void VisitPropertyDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            PropertyDeclarationSyntax node, AnalysisResults results) =>
            ApplyRuleV3077(model, visitInfo, node, results, node.Identifier);

        public void VisitEventDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            EventDeclarationSyntax node, AnalysisResults results) =>
            ApplyRuleV3077(model, visitInfo, node, results, node.Identifier);

        /// <summary>
        /// Declarations with fewer than two accessors, or with no accessor list, are never checked.
        /// Each matching accessor produces its own error.
        /// </summary>
        public void ApplyRuleV3077(SemanticModelAdapter model, VisitInfo visitInfo,
            BasePropertyDeclarationSyntax node, AnalysisResults results, SyntaxToken identifier)
        {
            if (node.AccessorList is null || node.AccessorList.Accessors.Count < AccessorListLowerBoundary)
                return;

            // DefaultLine only seeds the variable, because ApplyRule overwrites it before any
            // early return.
            int line = DefaultLine;
            foreach (AccessorDeclarationSyntax accessor in node.AccessorList.Accessors)
            {
                if (accessor.IsKind(SyntaxKind.SetAccessorDeclaration) && ApplyRule(model, visitInfo, accessor, ref line))
                    results.AppendError(this, new[] { line }, AnalyzerResources.V3077SetMessage,
                        string.Format(AnalyzerResources.V3077SetVerboseMessage, identifier.ToString()));
                if (accessor.IsKind(SyntaxKind.AddAccessorDeclaration) && ApplyRule(model, visitInfo, accessor, ref line))
                    results.AppendError(this, new[] { line }, string.Format(AnalyzerResources.V3077EventMessage,
                        EventAddMessageProp), string.Format(AnalyzerResources.V3077EventVerboseMessage,
                        EventAddMessageProp, identifier.ToString()));
                if (accessor.IsKind(SyntaxKind.RemoveAccessorDeclaration) && ApplyRule(model, visitInfo, accessor, ref line))
                    results.AppendError(this, new[] { line }, string.Format(AnalyzerResources.V3077EventMessage,
                        EventRemoveMessageProp), string.Format(AnalyzerResources.V3077EventVerboseMessage,
                        EventRemoveMessageProp, identifier.ToString()));
            }
        }

        public bool ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, AccessorDeclarationSyntax accessor, ref int line)
        {
            line = accessor.GetLineNumber();

            if (accessor.Body is null)
                return false;

            // A copy of the body's child nodes is taken so that Exception_1 can drop entries. Only
            // the count checks below use this filtered list; the later checks read Body.Statements
            // directly.
            var list = accessor.Body.ChildNodes().ToList();

            Exception_1(model, list);

            // A body left empty once contract and debug calls are removed, such as {
            // Debug.Assert(x != null); }, is not reported.
            if (list.Count == default)
                return false;

            const int ExceptionCase = 1;

            // A lone return, a lone empty statement, or a lone call whose name contains throw in
            // any letter case, such as ThrowHelper.NotSupported(), is skipped.
            if (list.Count == ExceptionCase)
            {
                if (list[default] is ReturnStatementSyntax)
                    return false;
                if (list[default] is EmptyStatementSyntax)
                    return false;
                if (list[default] is ExpressionStatementSyntax statement &&
                    statement.Expression is InvocationExpressionSyntax invLow &&
                    invLow.GetTokenName()?.ToString().ToLower().Contains("throw") == true)
                    return false;
            }

            if (accessor.Body.Statements.Any(x => x is ThrowStatementSyntax))
                return false;

            foreach (var Statement in accessor.Body.Statements.OfType<ExpressionStatementSyntax>())
            {
                var virtualValuesFinder = VirtualValuesFinder.Create(
                    model,
                    visitInfo.ParentContainer, Statement.Expression,
                    visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

                //для фильтров по виртуальным значениям:
            var virtEvaluator = new VirtualValuesEvaluator(model, Statement.Expression,
                    virtualValuesFinder.GetVirtualValuesContainer(Statement.Expression).Clone(false));

                // Each top-level expression statement goes through the virtual-value finder and
                // evaluator under the walker's timeout and cancellation token. If the merge sets
                // its out flag, the accessor is not reported.
                virtEvaluator.MergeInterproceduralInderectResults(Statement.Expression, false, out bool exceptionOccureed);
                if (exceptionOccureed)
                    return false;
            }

            if (accessor.Body.Statements.Any(x => x is ThrowStatementSyntax))
                return false;

            // A single-line or multi-line comment in the accessor's trivia that contains value as
            // a whole word, as in // value unused, suppresses the report.
            if (accessor.DescendantTrivia().Any(x=>
                (x.IsKind(SyntaxKind.SingleLineCommentTrivia) || x.IsKind(SyntaxKind.MultiLineCommentTrivia)) && 
                (CodeSearchUtils.IndexOfWholeWord(x.ToString(), "value", StringComparison.InvariantCulture, SearchMode.WholeWord) != NoIntFound)))
                return false;

            // Code in an inactive #if branch is not parsed into nodes, so a use of value there
            // could not be seen by the check below.
            if (accessor.Body.DescendantTrivia().Any(x => x.IsKind(SyntaxKind.IfDirectiveTrivia)
                || x.IsKind(SyntaxKind.EndIfDirectiveTrivia)))
                return false;

            // The search covers nested lambdas too. Because && binds tighter than ||, an
            // identifier whose symbol is null also ends the check, so unresolved code is never
            // reported.
            if (accessor.Body
                .DescendantNodesAndSelf().OfType<IdentifierNameSyntax>()
                .Any(v =>
                {
                    var symbol = model.GetSymbol(v);
                    return symbol is null || symbol.Name == ValueName && symbol.Kind == SymbolKind.Parameter;
                }))
                return false;

            return true;
        }

        /// <summary>
        /// Drops bare calls whose original definition's symbol string starts with the Contracts or
        /// Debug prefix, so that a body holding only such calls counts as empty.
        /// </summary>
        private void Exception_1(SemanticModelAdapter model, List<SyntaxNode> list) =>
            list.RemoveAll(x => x is ExpressionStatementSyntax { Expression: InvocationExpressionSyntax invExpr } &&
                                model.GetSymbol(invExpr) is {} currentMethod &&
                                currentMethod.OriginalDefinition.GetCachedSymbolString() is { } symbol &&
                                (symbol.StartsWith(ContractsProp) || symbol.StartsWith(DebugProp)));

        private const string ContractsProp = "System.Diagnostics.Contracts";
        private const string DebugProp = "System.Diagnostics.Debug";
        private const string EventAddMessageProp = "add";
        private const string EventRemoveMessageProp = "remove";
        private const int DefaultLine = 1;
        private const int NoIntFound = -1;
        private const int AccessorListLowerBoundary = 2;
        private const string ValueName = "value";
    }
}
