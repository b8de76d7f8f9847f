/*
 * Reports integer division or modulo, as a binary expression or a compound assignment, when each
 * operand is known to hold one single value and both values have the same absolute magnitude, so
 * the result is a constant. Both visitor methods pass their operands to ApplyRule3158. That method
 * strips parentheses, skips operands that are not integers and code marked as a unit test, and
 * keeps only division and modulo. It then asks the semantic model for the possible value ranges of
 * each operand. When both sides are single points of equal magnitude, GetEqualityValue gives the
 * constant result text that goes into the message.
 */
using System.Collections.Generic;
using System.Numerics;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3158CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule, IVisitAssignmentExpressionRule
	{
		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public const string errorCode = "V3158";

		public string ErrorCode => errorCode;

		public uint Level => 2;

		public uint CWEId => 682;

		public void VisitBinaryExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			BinaryExpressionSyntax node,
			AnalysisResults results)
		{
			// Every binary expression arrives here, so the filtering on operation kind happens
			// inside ApplyRule3158.
			ApplyRule3158(model, visitInfo, results, node.Left, node.Right, node, node.Kind());
		}

		public void VisitAssignmentExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			AssignmentExpressionSyntax node,
			AnalysisResults results)
		{
			ApplyRule3158(model, visitInfo, results, node.Left, node.Right, node, node.Kind());
		}

		private void ApplyRule3158(SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results,
			ExpressionSyntax leftOp, ExpressionSyntax rightOp, SyntaxNode originalNode, SyntaxKind operationKind)
		{
			leftOp = leftOp.SkipParenthesize();
			rightOp = rightOp.SkipParenthesize();

			// The type and unit-test exclusions run before the operation-kind filter, so they are
			// evaluated for every visited binary expression and assignment.
			if (CheckDiagnosticExceptions(model, originalNode, leftOp, rightOp))
				return;

			if (IsInterestedOperation(operationKind))
			{
				// Ranges are evaluated in the context of the enclosing container, so a range
				// reflects what is known about the operand at this point in that body.
				var leftValueRanges = model.GetIntegerVirtualValue(visitInfo.ParentContainer, leftOp).GetRanges();
				var rightValueRanges = model.GetIntegerVirtualValue(visitInfo.ParentContainer, rightOp).GetRanges();

				if (IsAlwaysEqual(leftValueRanges, rightValueRanges))
				{
					// Indexing element zero is valid only because IsAlwaysEqual has already
					// required exactly one range on each side.
					var equalityValue = GetEqualityValue(operationKind, leftValueRanges[0].Low, rightValueRanges[0].Low);
					
					AppendError(results, originalNode, equalityValue);
				}
			}
		}

		/// <summary>
		/// True only when each side is a single range with Low equal to High and the two points
		/// have equal absolute value. For example, [5,5] with [-5,-5] passes, while [5,5] with
		/// [4,4], or a range [1,5], does not.
		/// </summary>
		private static bool IsAlwaysEqual(List<IntegerRange> leftValueRanges, List<IntegerRange> rightValueRanges) =>
			leftValueRanges.Count == 1
			&& rightValueRanges.Count == 1
			&& leftValueRanges[0].Low == leftValueRanges[0].High
			&& rightValueRanges[0].Low == rightValueRanges[0].High
			&& BigInteger.Abs(leftValueRanges[0].Low) == BigInteger.Abs(rightValueRanges[0].Low);

		private void AppendError(AnalysisResults results, SyntaxNode originalNode, string value) =>
			results.AppendError(this, originalNode, string.Format(AnalyzerResources.V3158Message, value),
				string.Format(AnalyzerResources.V3158MessageVerbose, originalNode.GetNormalizedText(), value));

		private static bool IsInterestedOperation(SyntaxKind operationKind) =>
			operationKind == SyntaxKind.ModuloExpression
			|| operationKind == SyntaxKind.ModuloAssignmentExpression
			|| operationKind == SyntaxKind.DivideExpression
			|| operationKind == SyntaxKind.DivideAssignmentExpression;

		/// <summary>
		/// A true result means the expression is excluded: either operand's type is not an integer
		/// special type, which includes a type that cannot be resolved, or the node sits inside
		/// unit-test-marked code.
		/// </summary>
		private static bool CheckDiagnosticExceptions(SemanticModelAdapter model, SyntaxNode node, ExpressionSyntax left, ExpressionSyntax right)
		{
			if (!TypeUtils.IsIntegerType(model.GetTypeSymbol(left)?.SpecialType)
				|| !TypeUtils.IsIntegerType(model.GetTypeSymbol(right)?.SpecialType))
			{
				return true;
			}

			if (node.IsInsideUnitTestMarked(model))
				return true;

			return false;
		}

		/// <summary>
		/// Modulo of equal magnitudes always yields "0". Division yields "1" when both signs match
		/// and "-1" otherwise. For example, 5 / -5 gives "-1" and -3 / -3 gives "1". Zero counts as
		/// non-negative here.
		/// </summary>
		private static string GetEqualityValue(SyntaxKind operationKind, BigInteger leftValue, BigInteger rightValue)
		{
			if (operationKind == SyntaxKind.ModuloExpression
				|| operationKind == SyntaxKind.ModuloAssignmentExpression)
			{
				return "0";
			}

			if ((leftValue >= 0 && rightValue >= 0)
				|| (leftValue < 0 && rightValue < 0))
			{
				return "1";
			}

			return "-1";
		}
	}
}
