/*
 * Reports the non-short-circuit operators | and & applied to bool operands, since both sides are
 * always evaluated. VisitBinaryExpression keeps only those operators with a bool result.
 * HightLevel then decides whether the enclosing context gets an immediate level-1 report.
 * Otherwise ApplyExclusion suppresses expressions with side effects or with no calls or element
 * accesses, and lowers the level to 3 when a call's purity or target is uncertain.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3093CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule
    {
        public const string errorCode = "V3093";

        public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;

        public string ErrorCode { get; } = errorCode;

        public uint Level { get; } = 2;

        /// <summary>
        /// Levels passed to AppendError: 1 for the HightLevel case and 3 for uncertain calls; Level
        /// 2 is the default.
        /// </summary>
        private const uint highLevel = 1;
        private const uint lowLevel = 3;

        public uint CWEId => 480u;

        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo,
                            BinaryExpressionSyntax node, AnalysisResults results)
        {
            if (!node.IsKind(SyntaxKind.BitwiseOrExpression)
                && !node.IsKind(SyntaxKind.BitwiseAndExpression))
                return;

            // Only results whose type resolves to System.Boolean count, so integer flag arithmetic
            // with the same operators is left alone.
            var type = model.GetTypeSymbol(node);
            if (type == null
                || type.FullName() != typeof(bool).FullName)
                return;

            if (HightLevel(node))
            {
                results.AppendError(this, node, string.Format(AnalyzerResources.V3093Message, node.OperatorToken.ToString()),
                    "", highLevel);
            }
            else
            {
                // Starts at the default level; ApplyExclusion may lower it to 3 through the out
                // parameter.
                var level = this.Level;
                if (ApplyExclusion(model, node, out level))
                    return;

                results.AppendError(this, node, string.Format(AnalyzerResources.V3093Message, node.OperatorToken.ToString()),
                    "", level);
            }
        }

        private bool ApplyExclusion(SemanticModelAdapter model, BinaryExpressionSyntax node, out uint level)
        {
            level = this.Level;

            // Any assignment, ++ or --, or other prefix unary operator such as ! anywhere in the
            // expression suppresses the report.
            if (node.DescendantNodesAndSelf().Any(x => x is AssignmentExpressionSyntax)
                || node.DescendantNodesAndSelf().Any(x => x is PrefixUnaryExpressionSyntax)
                || node.DescendantNodesAndSelf().Any(x => x is PostfixUnaryExpressionSyntax))
            {
                return true;
            }

            var members = SyntaxNodeUtils.GetMemberNodes(model, node, SyntaxNodeUtils.FindMemberOptions.AllMembers);
            var countCheckedExpression = 0;
            foreach (var member in members)
            {
                if (member is InvocationExpressionSyntax)
                {
                    var invotation = member as InvocationExpressionSyntax;
                    // A null return type is taken as void; such a call runs only for its effect,
                    // so the expression is not reported.
                    var isVoit = invotation.GetReturnType(model) == null;
                    if (isVoit)
                        return true;

                    // Purity false (state-changing) suppresses the report; null (unknown) keeps it
                    // but at level 3.
                    var isPure = model.IsImmutableStateMethod(invotation);
                    if (isPure == false)
                        return true;

                    if (isPure == null)
                        level = lowLevel;

                    // Unresolved, virtual or override targets lower the level, because the body
                    // that runs may not be the one inspected.
                    var symbol = model.GetSymbol(invotation);
                    if (symbol == null || symbol.IsVirtual || symbol.IsOverride)
                        level = lowLevel;

                    countCheckedExpression++;
                }
                else if (member is ElementAccessExpressionSyntax)
                {
                    countCheckedExpression++;
                }
            }

            // Expressions without calls or element accesses, such as plain variables and
            // constants, are not reported.
            if (countCheckedExpression == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Finds the nearest enclosing if, do, while, variable declarator, conditional expression,
        /// return or expression statement. If none is found, or a class declaration is reached
        /// first, the result is false.
        /// </summary>
        private bool HightLevel(BinaryExpressionSyntax node)
        {
            var parent = node.UpToKind(SyntaxKind.IfStatement,
                                        SyntaxKind.DoStatement,
                                        SyntaxKind.WhileStatement,
                                        SyntaxKind.VariableDeclarator,
                                        SyntaxKind.ConditionalExpression,
                                        SyntaxKind.ReturnStatement,
                                        SyntaxKind.ExpressionStatement,
                                        SyntaxKind.ClassDeclaration);
            if (parent == null || parent.IsKind(SyntaxKind.ClassDeclaration))
                return false;

            // For if, do, while and ?: only the condition is examined; declarators, returns and
            // expression statements are examined whole.
            SyntaxNode condition = null;
            switch (parent.Kind())
            {
                case SyntaxKind.IfStatement:
                    condition = (parent as IfStatementSyntax).Condition;
                    break;

                case SyntaxKind.DoStatement:
                    condition = (parent as DoStatementSyntax).Condition;
                    break;

                case SyntaxKind.WhileStatement:
                    condition = (parent as WhileStatementSyntax).Condition;
                    break;

                case SyntaxKind.ConditionalExpression:
                    condition = (parent as ConditionalExpressionSyntax).Condition;
                    break;

                default:
                    condition = parent;
                    break;
            }

            // Returns false only when the context mixes ||, |, && and &. For example, a || b | c
            // && d & e gives false, while a || b | c gives true.
            if (condition.DescendantNodesAndSelf().Any(x => x.IsKind(SyntaxKind.LogicalOrExpression))
                && condition.DescendantNodesAndSelf().Any(x => x.IsKind(SyntaxKind.BitwiseOrExpression)))
            {
                return !(condition.DescendantNodesAndSelf().Any(
                    x => x.IsKind(SyntaxKind.LogicalAndExpression))
                    && condition.DescendantNodesAndSelf().Any(
                        x => x.IsKind(SyntaxKind.BitwiseAndExpression)));
            }

            return true;
        }
    }
}
