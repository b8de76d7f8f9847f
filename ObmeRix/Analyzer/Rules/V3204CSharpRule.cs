/*
 * Flags comparisons shaped like overflow checks on byte or ushort values, such as a + b < a or a >
 * a + b, after stripping parentheses, casts and as. C# promotes byte and ushort operands of + to
 * int, so such a sum cannot wrap and the comparison never detects a wrap. VisitBinaryExpression
 * picks out the sum and the lone operand. ApplyRule requires all three to classify as the same
 * small type and the lone operand to match one summand, and AppendError reports the whole
 * comparison.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3204CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule
	{
		public const string errorCode = "V3204";
		public string ErrorCode => errorCode;
		public uint Level => 1;

		public uint CWEId => 192;

		public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

		/// <summary>
		/// Only two shapes are examined: the sum on the left of &lt; or on the right of &gt;. Other
		/// operators and orientations, such as a &lt; a + b or &lt;=, are ignored.
		/// </summary>
		public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results) {
			if (node.IsKind(SyntaxKind.LessThanExpression))
			{
				if (node.Left.SkipParenthesize() is BinaryExpressionSyntax left &&
				    left.IsKind(SyntaxKind.AddExpression))
				{
					ApplyRule(left, node.Right, node, model, results);
				}
			}
			else if (node.IsKind(SyntaxKind.GreaterThanExpression))
			{
				if (node.Right.SkipParenthesize() is BinaryExpressionSyntax right &&
				    right.IsKind(SyntaxKind.AddExpression))
				{
					ApplyRule(right, node.Left, node, model, results);
				}
			}
		}
		
		private void ApplyRule(
			BinaryExpressionSyntax sumExpression,
			ExpressionSyntax otherOperand,
			BinaryExpressionSyntax rootNode,
			SemanticModelAdapter model,
			AnalysisResults results
		)
		{
			var left = sumExpression.Left.SkipParenthesizeCastAndAs();
			var right = sumExpression.Right.SkipParenthesizeCastAndAs();
			otherOperand = otherOperand.SkipParenthesizeCastAndAs();
			
			var exprType1 = ExpressionTypeIsTarget(left, model);
			var exprType2 = ExpressionTypeIsTarget(right, model);
			var exprType3 = ExpressionTypeIsTarget(otherOperand, model);

			// Example: with byte a and b, a + b < a classifies as Byte, Byte, Byte, and a matches
			// the left summand by value, so it is reported. In a + b < c, c matches neither
			// summand, so the method returns.
			if (exprType1 != exprType2 ||
			    exprType1 != exprType3 ||
			    exprType1 == ExpressionType.Other ||
			    !(SyntaxNodeUtils.CompareExpressions(model, left, otherOperand, NodesComparrisonOptions.CompareByValueAlways) ||
			      SyntaxNodeUtils.CompareExpressions(model, right, otherOperand, NodesComparrisonOptions.CompareByValueAlways)))
			{
				return;
			}

			AppendError(rootNode, results);
		}

		private enum ExpressionType {
			Other,
			Byte,
			UShort
		}
		
		/// <summary>
		/// Names, calls, member access and element access are typed through the semantic model. Any
		/// other expression is classified by recursing into its child expressions, which must all
		/// share one non-Other kind. So (x &amp; y) with two byte operands gives Byte, while x
		/// &amp; 1 gives Other.
		/// </summary>
		private ExpressionType ExpressionTypeIsTarget(ExpressionSyntax expression, SemanticModelAdapter model)
		{
			if (expression is SimpleNameSyntax or InvocationExpressionSyntax or MemberAccessExpressionSyntax or MemberBindingExpressionSyntax or ElementAccessExpressionSyntax) {
				var type = model.GetTypeSymbol(expression);
				if (type != null) {
					if (type.SpecialType == SpecialType.System_Byte) {
						return ExpressionType.Byte;
					}
					if (type.SpecialType == SpecialType.System_UInt16) {
						return ExpressionType.UShort;
					}
				}

				return ExpressionType.Other;
			}

			var expressions = expression.ChildNodes().OfType<ExpressionSyntax>();
			// Expressions without child expressions, such as literals, classify as Other here.
			if (!expressions.Any()) {
				return ExpressionType.Other;
			}

			var currentType = ExpressionType.Other;
			foreach (var e in expressions) {
				var foundType = ExpressionTypeIsTarget(e, model);
				// The first child sets currentType; a later child that is Other or of a different
				// kind makes the whole expression Other.
				if (foundType == ExpressionType.Other || (currentType != ExpressionType.Other && foundType != currentType)) {
					return ExpressionType.Other; 
				}

				currentType = foundType;
			}
			
			return currentType;
		}
		
		private void AppendError(BinaryExpressionSyntax rootNode, AnalysisResults results)
		{
			string message = AnalyzerResources.V3204Message;
			var messageVerbose = string.Format(AnalyzerResources.V3204MessageVerbose, rootNode.GetNormalizedText());
			results.AppendError(this, rootNode, message, messageVerbose, verboseMessageTemplate: AnalyzerResources.V3204MessageVerbose,
				sastMetrics: new []{"SEC-OVERFLOW-OR-INT-UINT"});
		}
	}
}
