/*
 * Reports a ?? b op c, where op is a logical, bitwise or equality operator and the leftmost
 * operand of the right side is a true or false literal. Because ?? binds looser than these
 * operators, x ?? true && y parses as x ?? (true && y).
 */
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
	public class V3177CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule
	{
		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public string ErrorCode => "V3177";
		public uint Level { get; } = 1;
		public uint CWEId => 783;

		public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo,
			BinaryExpressionSyntax node, AnalysisResults results)
		{
			if (node.Kind() != SyntaxKind.CoalesceExpression)
			{
				return;
			}

			// Only the top operator of the right side is checked against ValidateExpression;
			// operators deeper in the chain are not.
			if (node.Right is not BinaryExpressionSyntax rightExpression ||
				!ValidateExpression(rightExpression))
			{
				return;
			}

			var left = GetFirstLeftNode(rightExpression);
			if (left.IsKind(SyntaxKind.TrueLiteralExpression) ||
				left.IsKind(SyntaxKind.FalseLiteralExpression))
			{
				var literalNode = left as LiteralExpressionSyntax;
				var message = AnalyzerResources.V3177Message;
				var verboseMessage = string.Format(AnalyzerResources.V3177MessageVerbose,
					literalNode.ToString(), rightExpression.OperatorToken.Text);

				results.AppendError(this, node, message, verboseMessage, Level, CWEId);
			}
		}

		/// <summary>
		/// Follows Left through nested binary expressions and strips parentheses only at the end,
		/// so for x ?? false == y || z it returns false, while a parenthesized binary left operand
		/// is returned whole and never matches a literal.
		/// </summary>
		private ExpressionSyntax GetFirstLeftNode(ExpressionSyntax expression)
		{
			if (expression is BinaryExpressionSyntax binary)
			{
				return GetFirstLeftNode(binary.Left);
			}

			return expression.SkipParenthesize();
		}

		private bool ValidateExpression(ExpressionSyntax expression)
		{
			var kind = expression.Kind();
			return kind is
					SyntaxKind.LogicalAndExpression or
					SyntaxKind.LogicalOrExpression or
					SyntaxKind.BitwiseAndExpression or
					SyntaxKind.BitwiseOrExpression or
					SyntaxKind.ExclusiveOrExpression or
					SyntaxKind.EqualsExpression or
					SyntaxKind.NotEqualsExpression;
		}
	}
}
