/*
 * Flags integer divisions whose truncated result is then used where a float, double or decimal is
 * expected. VisitBinaryExpression delegates to ApplyRuleV3041, which keeps only divisions with two
 * integer-typed operands. It then drops divisions whose operands are known constants that divide
 * exactly. Finally it climbs to the nearest enclosing declaration, return, argument, comparison or
 * assignment and checks whether that context has a real type. The two out strings carry the
 * division's type and the real target type into the formatted messages.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System.Linq;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3041CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule
	{
		public const string errorCode = "V3041";
		private const uint defaultLevel = 1;
		private uint level = 1;

		public AnalyzerType AnalyzerType =>
			AnalyzerType.General;

		public string ErrorCode => errorCode;

		public uint Level => level;

		public uint CWEId => 682;

		public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo,
			BinaryExpressionSyntax node, AnalysisResults results)
		{
			// An error is appended only when ApplyRuleV3041 succeeds; castedTypeStr is the
			// division's own type and castToTypeStr the real type it flows into.
			if (ApplyRuleV3041(model, visitInfo, node, out string castedTypeStr, out string castToTypeStr))
				results.AppendError(this, node, string.Format(AnalyzerResources.V3041Message, castedTypeStr, castToTypeStr),
					string.Format(AnalyzerResources.V3041VerboseMessage, node.GetNormalizedText(), castedTypeStr, castToTypeStr));
		}

		private bool ApplyRuleV3041(SemanticModelAdapter model, VisitInfo visitInfo,
			BinaryExpressionSyntax node, out string castedTypeStr, out string castToTypeStr)
		{
			// Both out strings must be assigned on every early return, so they start empty and
			// stay empty when nothing is reported.
			castedTypeStr = castToTypeStr = string.Empty;

			if (!node.IsKind(SyntaxKind.DivideExpression))
				return false;

			// Virtual values for the operands are computed within the parent container, bounded by
			// the walker's timeout and cancellation token.
			var virtualValuesContainer = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, node,
					visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
				.GetVirtualValuesContainer(node);

			var firstVV = VirtualValuesUtils.GetIntegerVirtualValue(model, virtualValuesContainer, node.Left);
			var secondVV = VirtualValuesUtils.GetIntegerVirtualValue(model, virtualValuesContainer, node.Right);

			// When both operands are single known values and the divisor is non-zero and divides
			// the dividend, truncation loses nothing: 10 / 5 is skipped, while 10 / 4 (giving 2,
			// not 2.5) goes on to the type checks.
			if (firstVV.State == VirtualState.Set && secondVV.State == VirtualState.Set)
			{
				var secondVVRanges = secondVV.GetRanges();
				var firstVVRanges = firstVV.GetRanges();

				if (secondVVRanges.Count == 1 && firstVVRanges.Count == 1 &&
				    secondVVRanges[0].High == secondVVRanges[0].Low &&
				    firstVVRanges[0].High == firstVVRanges[0].Low &&
				    secondVVRanges[0].High != 0 && firstVVRanges[0].High % secondVVRanges[0].High == 0)
				{
					return false;
				}
			}
			// Holds the type of whatever target the switch below finds, despite its name.
			ITypeSymbol rightTypeSymbol = null;

			var left = model.GetTypeSymbol(node.Left);
			var right = model.GetTypeSymbol(node.Right);

			if (left == null || right == null)
				return false;

			// Both operands must be one of the eight integer types listed in IsIntegerType.
			if (!IsIntegerType(left) || !IsIntegerType(right))
				return false;

			// The division's result type comes from the semantic model, so short / short reports
			// int.
			if (!TryGetTypeName(model.GetTypeSymbol(node), out castedTypeStr))
				return false;

			// A cast on the left operand from a real-typed expression, such as (int)d / 2 with d
			// double, is not reported.
			if (node.Left.IsKind(SyntaxKind.CastExpression))
			{
				var typeOfX = model.GetTypeSymbol((node.Left as CastExpressionSyntax).Expression);
				if (typeOfX == null || IsRealType(typeOfX))
					return false;
			}

			// Search stops at the first of these kinds; BracketedArgumentList has no case below,
			// so indexer arguments end in the default branch and are not reported.
			var candidate = node.UpToKind(SyntaxKind.LocalDeclarationStatement,
				SyntaxKind.BracketedArgumentList,
				SyntaxKind.InvocationExpression,
				SyntaxKind.PropertyDeclaration,
				SyntaxKind.FieldDeclaration,
				SyntaxKind.ReturnStatement,
				SyntaxKind.LessThanExpression,
				SyntaxKind.LessThanOrEqualExpression,
				SyntaxKind.GreaterThanExpression,
				SyntaxKind.GreaterThanOrEqualExpression,
				SyntaxKind.EqualsExpression,
				SyntaxKind.NotEqualsExpression,
				SyntaxKind.AddAssignmentExpression,
				SyntaxKind.SimpleAssignmentExpression,
				SyntaxKind.MultiplyAssignmentExpression,
				SyntaxKind.DivideAssignmentExpression,
				SyntaxKind.SubtractAssignmentExpression,
				SyntaxKind.AndAssignmentExpression,
				SyntaxKind.OrAssignmentExpression);

			if (candidate == null)
				return false;

			switch (candidate.Kind())
			{
				// For a call argument, the parameter at the same position supplies the target
				// type; calls whose argument count differs from the parameter count, as with
				// optional or params parameters, are skipped.
				case SyntaxKind.InvocationExpression:
					var argument =
						node.UpToKind(SyntaxKind.Argument) as ArgumentSyntax;
					if (argument == null)
						return false;
					var argumentList = argument.Parent as ArgumentListSyntax;
					if (argumentList == null)
						return false;
					var argIndex = argumentList.Arguments.IndexOf(argument);
					var methodSymbol = model.GetSymbol(argumentList.Parent) as IMethodSymbol;
					if (methodSymbol == null)
						return false;
					var parameters = methodSymbol.Parameters;
					if (parameters.Length != argumentList.Arguments.Count)
						return false;
					var selectMethodParam = methodSymbol.Parameters.ElementAt(argIndex);
					return IsRealType(selectMethodParam.Type) && TryGetTypeName(selectMethodParam.Type, out castToTypeStr);
				case SyntaxKind.PropertyDeclaration:
					return TryGetTypeSymbol(model, (candidate as PropertyDeclarationSyntax).Type, out rightTypeSymbol) && IsRealType(rightTypeSymbol) && TryGetTypeName(rightTypeSymbol, out castToTypeStr);
				case SyntaxKind.FieldDeclaration:
					return TryGetTypeSymbol(model, (candidate as FieldDeclarationSyntax).Declaration.Type, out rightTypeSymbol) && IsRealType(rightTypeSymbol) && TryGetTypeName(rightTypeSymbol, out castToTypeStr);
				case SyntaxKind.LocalDeclarationStatement:
					return TryGetTypeSymbol(model, (candidate as LocalDeclarationStatementSyntax).Declaration.Type, out rightTypeSymbol) && IsRealType(rightTypeSymbol) && TryGetTypeName(rightTypeSymbol, out castToTypeStr);
				// The return target is the enclosing method's return type or property type;
				// anything else yields false.
				case SyntaxKind.ReturnStatement:
					var funcDecl = candidate.UpToKind(SyntaxKind.MethodDeclaration,
						SyntaxKind.PropertyDeclaration);
					if (funcDecl == null)
						return false;
					if (funcDecl.IsKind(SyntaxKind.MethodDeclaration))
						return TryGetTypeSymbol(model, (funcDecl as MethodDeclarationSyntax).ReturnType, out rightTypeSymbol) && IsRealType(rightTypeSymbol) && TryGetTypeName(rightTypeSymbol, out castToTypeStr);
					if (funcDecl.IsKind(SyntaxKind.PropertyDeclaration))
						return TryGetTypeSymbol(model, (funcDecl as PropertyDeclarationSyntax).Type, out rightTypeSymbol) && IsRealType(rightTypeSymbol) && TryGetTypeName(rightTypeSymbol, out castToTypeStr);
					return false;
				// The left operand is tried first and the right only if the left is not real; in x
				// / 2 > 0.5 the left is the integer division itself, so the right operand's double
				// is used.
				case SyntaxKind.EqualsExpression:
				case SyntaxKind.NotEqualsExpression:
				case SyntaxKind.LessThanExpression:
				case SyntaxKind.LessThanOrEqualExpression:
				case SyntaxKind.GreaterThanExpression:
				case SyntaxKind.GreaterThanOrEqualExpression:
					var binaryExpr = candidate as BinaryExpressionSyntax;
					var isFoundLeftOperand = TryGetTypeSymbol(model, binaryExpr.Left.SkipParenthesize(), out rightTypeSymbol) && IsRealType(rightTypeSymbol);
					var isFoundRightOperand = false;
					if (!isFoundLeftOperand)
						isFoundRightOperand = TryGetTypeSymbol(model, binaryExpr.Right.SkipParenthesize(), out rightTypeSymbol) && IsRealType(rightTypeSymbol);
					return (isFoundLeftOperand || isFoundRightOperand) && TryGetTypeName(rightTypeSymbol, out castToTypeStr);
				// For plain and compound assignments the target type is that of the assigned-to
				// expression.
				case SyntaxKind.SimpleAssignmentExpression:
				case SyntaxKind.AddAssignmentExpression:
				case SyntaxKind.SubtractAssignmentExpression:
				case SyntaxKind.MultiplyAssignmentExpression:
				case SyntaxKind.DivideAssignmentExpression:
				case SyntaxKind.AndAssignmentExpression:
				case SyntaxKind.OrAssignmentExpression:
					return TryGetTypeSymbol(model, (candidate as AssignmentExpressionSyntax).Left, out rightTypeSymbol) && IsRealType(rightTypeSymbol) && TryGetTypeName(rightTypeSymbol, out castToTypeStr);
				default:
					return false;
			}
		}

		/// <summary>
		/// Fails on a null node or when the model resolves no type, leaving typeSmb null.
		/// </summary>
		private bool TryGetTypeSymbol(SemanticModelAdapter model, SyntaxNode node, out ITypeSymbol typeSmb)
		{
			typeSmb = null;
			if (node == null)
				return false;
			typeSmb = model.GetTypeSymbol(node);
			return typeSmb != null;
		}

		/// <summary>
		/// Matching is by full name against System.Single, System.Decimal and System.Double, so
		/// only these three count as real.
		/// </summary>
		private bool IsRealType(ITypeSymbol exprType)
		{
			if (exprType == null)
				return false;
			var typeName = exprType.FullName();
			return string.Equals(typeName, typeof(float).FullName)
			       || string.Equals(typeName, typeof(decimal).FullName)
			       || string.Equals(typeName, typeof(double).FullName);
		}

		/// <summary>
		/// Succeeds for any non-null symbol; the display name comes from a shared cache.
		/// </summary>
		private bool TryGetTypeName(ITypeSymbol exprType, out string typeName)
		{
			typeName = string.Empty;
			if (exprType == null)
				return false;
			typeName = SymbolNameCache.GetCachedSymbolString(exprType);
			return true;
		}

		/// <summary>
		/// Only these eight names count; char and native-sized integers are not included, so
		/// divisions on them are never reported.
		/// </summary>
		private bool IsIntegerType(ITypeSymbol exprType)
		{
			if (exprType == null)
				return false;

			var typeName = exprType.FullName();
			return string.Equals(typeName, typeof(short).FullName)
			       || string.Equals(typeName, typeof(int).FullName)
			       || string.Equals(typeName, typeof(long).FullName)
			       || string.Equals(typeName, typeof(ushort).FullName)
			       || string.Equals(typeName, typeof(uint).FullName)
			       || string.Equals(typeName, typeof(ulong).FullName)
			       || string.Equals(typeName, typeof(byte).FullName)
			       || string.Equals(typeName, typeof(sbyte).FullName);
		}
	}
}
