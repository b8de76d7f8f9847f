/*
 * Flags a plain '=' assignment between two bool operands inside the condition of an if, while, do
 * or for statement, or of a ?: expression. Each visitor hands its condition and owning node to
 * ApplyRuleV3055. That method collects candidate assignments and drops chained ones, parenthesized
 * ones and some local-variable cases. AppendError then picks the message pair and statement
 * keyword from the owner's kind. No state is kept between visits.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3055CSharpRule : ISingleErrorCodeRule, IVisitIfStatementRule, IVisitWhileStatementRule, IVisitDoStatementRule, IVisitConditionalExpressionRule, IVisitForStatementRule
    {
        public const string errorCode = "V3055";
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => 3;
        public uint CWEId => 481;

        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
        {
            ApplyRuleV3055(model: model, node.Condition, ownerNode: node, results: results);
        }

        public void VisitWhileStatement(SemanticModelAdapter model, VisitInfo visitInfo, WhileStatementSyntax node, AnalysisResults results)
        {
            ApplyRuleV3055(model, node.Condition, ownerNode: node, results);
        }

        public void VisitDoStatement(SemanticModelAdapter model, VisitInfo visitInfo, DoStatementSyntax node, AnalysisResults results)
        {
            ApplyRuleV3055(model, node.Condition, ownerNode: node, results);
        }

        public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
        {
            ApplyRuleV3055(model, node.Condition, ownerNode: node, results);
        }

        public void VisitConditionalExpression(SemanticModelAdapter model, VisitInfo visitInfo, ConditionalExpressionSyntax node, AnalysisResults results)
        {
            ApplyRuleV3055(model, node.Condition, ownerNode: node, results);
        }

        void ApplyRuleV3055(SemanticModelAdapter model, ExpressionSyntax condition, SyntaxNode ownerNode, AnalysisResults results)
        {
            // A for statement may have no condition, as in for(;;), so a null condition is
            // skipped.
            if (condition == null)
            {
                return;
            }

            // The predicate only controls descent. Assignments, invocations and object creations
            // are still returned, but their children are not searched. So an assignment inside
            // call or constructor arguments, or nested in another assignment, is never examined.
            var assignmentsInCondition = condition.DescendantNodesAndSelf(n =>
                                                 {
                                                     if (n is AssignmentExpressionSyntax || n is InvocationExpressionSyntax || n is ObjectCreationExpressionSyntax)
                                                     {
                                                         return false;
                                                     }

                                                     return true;
                                                 })
                                                 .OfType<AssignmentExpressionSyntax>();

            foreach (var assignment in assignmentsInCondition)
            {
                // Chained assignments such as a = b = c are skipped.
                if (assignment.Right is AssignmentExpressionSyntax)
                {
                    continue;
                }

                // Both sides must resolve to System.Boolean, and the operator must be plain '=',
                // so compound forms like |= and &= are not reported. If either type cannot be
                // resolved, the comparison is false and the assignment is skipped.
                var leftIsBool = model.GetTypeSymbol(assignment.Left)?.FullName() == typeof(bool).FullName;
                var rightIsBool = model.GetTypeSymbol(assignment.Right)?.FullName() == typeof(bool).FullName;

                if (!leftIsBool || !rightIsBool || !assignment.OperatorToken.IsKind(SyntaxKind.EqualsToken))
                {
                    continue;
                }

                // An extra pair of parentheses, as in if ((a = b)), exempts the assignment. The
                // exception is when those parentheses are themselves the condition of a ?:
                // expression, as in (a = b) ? x : y, which is still reported.
                if (assignment.Parent is ParenthesizedExpressionSyntax && !(assignment.Parent.Parent is ConditionalExpressionSyntax))
                {
                    continue;
                }

                var symbol = model.GetSymbol(assignment.Left);

                // For a local declared without an initializer, the helper examines uses between
                // the declaration and this assignment. The assignment is reported only when the
                // helper returns exactly false; true or null skips it.
                if (symbol != null && symbol.Kind == SymbolKind.Local && symbol.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax() is VariableDeclaratorSyntax varDecl && varDecl.Initializer == null)
                {
                    var isRead = SyntaxNodeUtils.AnalyzeUsageBetween(model, varDecl, assignment.Left, SyntaxNodeUtils.UsageAnalysisOptions.ReadWriteValue, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);

                    if (!false.Equals(isRead))
                    {
                        continue;
                    }
                }

                AppendError(assignment, ownerNode, results);
            }
        }

        private void AppendError(SyntaxNode node, SyntaxNode ownerNode, AnalysisResults results)
        {
            // These defaults stay empty unless an owner kind below matches. A ?: owner gets the
            // compare messages, and its keyword stays empty.
            string statement = string.Empty;
            string message = string.Empty;
            string verboseMessage = string.Empty;

            if (ownerNode is IfStatementSyntax || ownerNode is WhileStatementSyntax || ownerNode is DoStatementSyntax || ownerNode is ForStatementSyntax)
            {
                message = AnalyzerResources.V3055Message;
                verboseMessage = AnalyzerResources.V3055VerboseMessage;
                // The owner is exactly one of these four kinds, so only one keyword assignment
                // takes effect.
                if (ownerNode is IfStatementSyntax)
                {
                    statement = "if";
                }
                if (ownerNode is WhileStatementSyntax)
                {
                    statement = "while";
                }
                if (ownerNode is DoStatementSyntax)
                {
                    statement = "do";
                }
                if (ownerNode is ForStatementSyntax)
                {
                    statement = "for";
                }
            }

            if (ownerNode is ConditionalExpressionSyntax)
            {
                message = AnalyzerResources.V3055CompareMessage;
                verboseMessage = AnalyzerResources.V3055CompareVerboseMessage;
            }

            // Placeholder 0 of the short message is the keyword. The verbose message gets the
            // assignment's normalized text first and the keyword second.
            results.AppendError(
                ruleInfo: this,
                node,
                message: string.Format(message, statement),
                verboseMessage: string.Format(verboseMessage, node.GetNormalizedText(), statement)
            );
        }
    }
}
