/*
 * Reports an OrderBy or OrderByDescending call made directly on the result of another call typed
 * IOrderedEnumerable, and an orderby query clause that directly follows another orderby clause.
 * Both visit entry points go through ApplyRuleV3078, which dispatches on the node kind and, on a
 * match, builds the line and message with CreateMessageInfo. The invocation check passes the
 * method names it found through out parameters; on the clause path they stay null.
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

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3078CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule, IVisitOrderByClauseRule
    {
        public const string errorCode = "V3078";
        private const uint defaultLevel = 2;
        private const string IOrdEnName = "IOrderedEnumerable";
        private static readonly string[] OrderByNames = { "OrderBy", "OrderByDescending" };
        /// <summary>
        /// Level returns this field, and this class never assigns it after initialization.
        /// </summary>
        private uint level = defaultLevel;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        public uint Level => level;

        public uint CWEId => 0;

        public void VisitOrderByClause(SemanticModelAdapter model, VisitInfo visitInfo, OrderByClauseSyntax node, 
            AnalysisResults results) => ApplyRuleV3078(model, node, results);

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, 
            AnalysisResults results) => ApplyRuleV3078(model, node, results);

        private void ApplyRuleV3078(SemanticModelAdapter model, SyntaxNode node, AnalysisResults results)
        {
            string methodName = null, prevMethodName = null;
            // Because && binds tighter than ||, each kind test guards its own as cast.
            if (node.IsKind(SyntaxKind.OrderByClause) && ApplyRuleV3078Clause(model, node as OrderByClauseSyntax) ||
                node.IsKind(SyntaxKind.InvocationExpression) && ApplyRuleV3078Invocation(model, node as InvocationExpressionSyntax,
                    out methodName, out prevMethodName))
            {
                CreateMessageInfo(node, out int line, out string message, prevMethodName, methodName);
                results.AppendError(this, new List<int> { line }, message, "");
            }
        }

        private bool ApplyRuleV3078Clause(SemanticModelAdapter model, OrderByClauseSyntax node)
        {
            // A clause that is not inside a query body is never reported.
            if (!(node.UpToKind(SyntaxKind.QueryBody) is QueryBodySyntax queryBody))
                return false;
            var prevNode = GetPrevClauseSyntax(node, queryBody);
            return prevNode is OrderByClauseSyntax;
        }

        private bool ApplyRuleV3078Invocation(SemanticModelAdapter model, InvocationExpressionSyntax node,
            out string methodName, out string prevMethodName)
        {
            prevMethodName = null;
            methodName = node.GetTokenName()?.ValueText;
            if (string.IsNullOrEmpty(methodName))
                return false;
            if (!OrderByNames.Contains(methodName))
                return false;
            (var typeSymbol, prevMethodName) = GetPrevInvocationInfo(model, node);
            // Only the simple type name is compared, and static Equals returns false when no
            // previous call was found. For list.OrderBy(a).OrderBy(b), the receiver
            // list.OrderBy(a) is IOrderedEnumerable, so the call is reported.
            return Equals(typeSymbol?.Name, IOrdEnName);
        }

        private (ITypeSymbol typeSymbol, string methodName) GetPrevInvocationInfo(SemanticModelAdapter model,
            InvocationExpressionSyntax node)
        {
            // Only a receiver that is itself a call reached through member access is inspected. A
            // variable holding an ordered sequence yields default, which is (null, null).
            var memberAccess = (node.Expression as MemberAccessExpressionSyntax)?.Expression as
                    InvocationExpressionSyntax;
            if (memberAccess is null)
                return default;
            var typeSymbol = model.GetTypeSymbol(memberAccess);
            var methodName = memberAccess.GetTokenName()?.ValueText;
            return (typeSymbol, methodName);
        }

        private SyntaxNode GetPrevClauseSyntax(QueryClauseSyntax node, QueryBodySyntax queryBody)
        {
            var index = queryBody.Clauses.IndexOf(node);
            if (index == 0)
                return null;
            return queryBody.Clauses.ElementAt(index-1);
        }

        private void CreateMessageInfo(SyntaxNode node, out int line, out string message, string prevMethodName, string methodName)
        {
            const string OrderAll = "OrderBy...";
            if (!node.IsKind(SyntaxKind.InvocationExpression))
            {
                line = node.GetLineNumber();
                message = AnalyzerResources.V3078ClauseMessage;
                return;
            }

            // For example, OrderBy after OrderBy gives (OrderBy, ThenBy), OrderByDescending after
            // anything gives (OrderBy..., ThenByDescending), and OrderBy after OrderByDescending
            // gives (OrderBy..., ThenBy).
            var (method, nextMethodName) = (prevMethodName, methodName) switch
            {
                (OrderName1, OrderName1) => (methodName, ThenName1),
                (_, OrderName1) => (OrderAll, ThenName1),
                (_, OrderName2) => (OrderAll, ThenName2),
                _ => (methodName, ThenName1),
            };
            // The cast holds because a report needs GetPrevInvocationInfo to have found a member
            // access. Using the name's line points at the offending call even when the chain spans
            // several lines.
            line = ((node as InvocationExpressionSyntax)?.Expression as MemberAccessExpressionSyntax).Name.GetLineNumber();
            message = string.Format(AnalyzerResources.V3078InvocationMessage, method, nextMethodName);
        }
        private const string OrderName1 = "OrderBy";
        private const string OrderName2 = "OrderByDescending";
        private const string ThenName1 = "ThenBy";
        private const string ThenName2 = "ThenByDescending";
    }
}
