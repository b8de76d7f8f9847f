/*
 * Reports a doubled pair of parentheses whose inner binary expression starts with a prefix unary
 * operand or mixes certain operators. Each visitor reduces its node to an inner
 * ParenthesizedExpressionSyntax in one of these places: directly inside another parenthesized
 * expression, as an if, while or do condition, or as the only call argument. Any other shape
 * becomes null, which CommonParenthesizedExpression ignores. ApplyRuleV3088 then uses
 * GetLeftTerminalExpression for a leading prefix operator and GetAllOperator to gather operators
 * and type flags. It compares the first and last operators through groupOperations.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    [CSharpRuleName(errorCode)]
    [RuleAnalyzerType(EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.General)]
    [Level(DiagnosticLevel.Level.Level2)]
    public class V3088CSharpRule :
        ISingleErrorCodeRule,
        IVisitParenthesizedExpressionRule,
        IVisitIfStatementRule,
        IVisitWhileStatementRule,
        IVisitDoStatementRule,
        IVisitArgumentListRule
    {
        public const string errorCode = "V3088";
        public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType => EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.General;

        public string ErrorCode => errorCode;

        public uint Level { get; } = 2;

        public uint CWEId { get; } = 0;
        /// <summary>
        /// Sorts operators into group 1 (arithmetic and shifts) and group 2 (logical, relational
        /// and equality). When the first or last operator is missing here, such as &amp; or ??, a
        /// multi-operator list is reported.
        /// </summary>
        private static Dictionary<SyntaxKind, int> groupOperations
            = new Dictionary<SyntaxKind, int>()
            {
                { SyntaxKind.PlusToken, 1 },
                { SyntaxKind.MinusToken, 1 },
                { SyntaxKind.AsteriskToken, 1 },
                { SyntaxKind.SlashToken, 1 },
                { SyntaxKind.PercentToken, 1 },
                { SyntaxKind.LessThanLessThanToken, 1 },
                { SyntaxKind.GreaterThanGreaterThanToken, 1 },

                { SyntaxKind.AmpersandAmpersandToken, 2 },
                { SyntaxKind.BarBarToken, 2 },
                { SyntaxKind.LessThanToken, 2 },
                { SyntaxKind.LessThanEqualsToken, 2 },
                { SyntaxKind.GreaterThanToken, 2 },
                { SyntaxKind.GreaterThanEqualsToken, 2 },
                { SyntaxKind.EqualsEqualsToken, 2 },
                { SyntaxKind.ExclamationEqualsToken, 2 },
            };

        /// <summary>
        /// For `((e))`, the visited outer node yields the inner parentheses; for a single pair, the
        /// cast gives null.
        /// </summary>
        public void VisitParenthesizedExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ParenthesizedExpressionSyntax node,
            AnalysisResults results
        ) => CommonParenthesizedExpression(model, node.Expression as ParenthesizedExpressionSyntax, results);

        /// <summary>
        /// Condition excludes the if's own parentheses, so it is parenthesized only with a second
        /// pair, as in `if ((a))`.
        /// </summary>
        public void VisitIfStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            IfStatementSyntax node,
            AnalysisResults results
        ) => CommonParenthesizedExpression(model, node.Condition as ParenthesizedExpressionSyntax, results);

        public void VisitWhileStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            WhileStatementSyntax node,
            AnalysisResults results
        ) => CommonParenthesizedExpression(model, node.Condition as ParenthesizedExpressionSyntax, results);

        public void VisitDoStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            DoStatementSyntax node,
            AnalysisResults results
        ) => CommonParenthesizedExpression(model, node.Condition as ParenthesizedExpressionSyntax, results);

        /// <summary>
        /// Only a single-argument list like `Foo((a + b * c))` is checked. With zero or several
        /// arguments, null is passed and nothing is reported.
        /// </summary>
        public void VisitArgumentList(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ArgumentListSyntax node,
            AnalysisResults results
        ) => CommonParenthesizedExpression(
            model,
            node.Arguments.Count == 1
                ? node.Arguments.First().Expression as ParenthesizedExpressionSyntax
                : null,
            results
        );

        public void CommonParenthesizedExpression(SemanticModelAdapter model, ParenthesizedExpressionSyntax node, AnalysisResults results)
        {
            if (node == null) return;
            // The error is attached to the inner parenthesized node, and the verbose message shows
            // its normalized text.
            if (ApplyRuleV3088(model, node.Expression))
                results.AppendError(
                    this,
                    node,
                    string.Format(AnalyzerResources.V3088Message),
                    string.Format(
                        AnalyzerResources.V3088VerboseMessage,
                        node.GetNormalizedText()
                    )
                );
        }

        private class TupleSyntaxKind
        {
            public SyntaxKind First { get; set; }
            public SyntaxKind Last { get; set; }
        }

        private bool ApplyRuleV3088(
            SemanticModelAdapter model,
            ExpressionSyntax expression
        )
        {
            var branchExpression = expression as BinaryExpressionSyntax;
            if (branchExpression == null)
                return false;
            // A prefix unary operand at the far left, as in `((!a == b))`, is reported at once,
            // before any operator counting.
            if (GetLeftTerminalExpression(branchExpression) is PrefixUnaryExpressionSyntax)
                return true;

            var isOnlyOneType = true;
            var isBoolean = true;
            // Both flags start true and GetAllOperator can only clear them, so they hold for every
            // binary node it visited.
            var operatorsList = GetAllOperator(model, branchExpression, ref isOnlyOneType, ref isBoolean).ToList();
            // A single operator, as in `((a + b))`, is never reported here.
            if (operatorsList.Count > 1)
            {
                // Pure additive chains over one type, like `((a + b - c))` on ints, are left
                // alone.
                if ((isOnlyOneType && operatorsList.All(st => st == SyntaxKind.PlusToken || st == SyntaxKind.MinusToken)))
                {
                    return false;
                }
                // Apart from the additive check above, only the root operator and the last one
                // collected decide the outcome; middle operators do not.
                if (operatorsList[0] == operatorsList[operatorsList.Count - 1])
                    return false;
                else if (groupOperations.ContainsKey(operatorsList[0]) && groupOperations.ContainsKey(operatorsList[operatorsList.Count - 1]))
                {
                    var firstItem = groupOperations[operatorsList[0]];
                    var lastItem = groupOperations[operatorsList[operatorsList.Count - 1]];

                    // Operators in the same group are reported, but group 2 also needs every
                    // operand to be bool of one type. Traces: `((x && y || z))` on bools gives
                    // [||, &&], group 2 with both flags true, so it is reported. `((a < b && c <
                    // d))` on ints gives [&&, <, <] with isBoolean false, so it is not. `((a + b *
                    // c))` gives [+, *] in group 1, so it is reported.
                    return firstItem == lastItem && (firstItem != 2 || isOnlyOneType && isBoolean);
                }
                else
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Follows Left links until a non-binary node; a parenthesized left operand ends the walk
        /// because it is not a BinaryExpressionSyntax.
        /// </summary>
        private ExpressionSyntax GetLeftTerminalExpression(ExpressionSyntax expression)
        {
            BinaryExpressionSyntax branchExpression;
            while ((branchExpression = expression as BinaryExpressionSyntax) != null)
                expression = branchExpression.Left;
            return expression;
        }

        //return all exist operator sorted by depth
        private IEnumerable<SyntaxKind> GetAllOperator(
            SemanticModelAdapter model,
            ExpressionSyntax expression,
            ref bool isOnlyOneType,
            ref bool isBoolean
        )
        {//check that all types are the same
            var list = new List<SyntaxKind>();
            var branchExpression = expression as BinaryExpressionSyntax;
            // as and is take a type on the right, so they end the walk with an empty list and
            // leave both flags unchanged. A non-binary operand, including a parenthesized one,
            // ends it too.
            if (branchExpression == null
                || branchExpression.OperatorToken.IsKind(SyntaxKind.AsKeyword)
                || branchExpression.OperatorToken.IsKind(SyntaxKind.IsKeyword))
                return list;

            var leftType = model.GetTypeSymbol(branchExpression.Left);
            var rightType = model.GetTypeSymbol(branchExpression.Right);

            // A null literal on either side keeps the one-type flag, so `x == null` does not count
            // as mixing types.
            isOnlyOneType &= branchExpression.Left.IsKind(SyntaxKind.NullLiteralExpression) ||
                branchExpression.Right.IsKind(SyntaxKind.NullLiteralExpression) ||
                leftType.EqualsSymbol(rightType);
            // The null-conditional makes an untyped operand count as non-bool.
            isBoolean &= (leftType?.FullName() == typeof(bool).FullName) &&
                (rightType?.FullName() == typeof(bool).FullName);

            list.Add(branchExpression.OperatorToken.Kind()); //would be done recursively

            // The root comes first, then the right subtree, then the left, so both `a + b * c` and
            // `a * b + c` yield [+, *]. The recursive calls run while the arguments are evaluated,
            // since this is not an iterator, so the ref flags are final when the caller reads
            // them.
            return list
                .Concat(GetAllOperator(model, branchExpression.Right, ref isOnlyOneType, ref isBoolean))
                .Concat(GetAllOperator(model, branchExpression.Left, ref isOnlyOneType, ref isBoolean));
        }
    }
}
