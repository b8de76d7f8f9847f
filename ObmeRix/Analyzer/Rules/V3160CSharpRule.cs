/*
 * Reports a call to Enum.HasFlag whose receiver and single argument resolve to different enum
 * types. VisitInvocationExpression filters to one-argument member-access calls bound to
 * Enum.HasFlag. It then asks GetTypeSkippingParenthesizeAndBaseEnumCasts for the effective enum
 * type of each side and compares the two. The message names each type by its last two dotted
 * segments, through GetTypeNameWithContainingNamespace.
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
	public class V3160CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule
	{
		public string ErrorCode => "V3160";

		public uint Level => 1;

		public uint CWEId => 686;

		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
		{
			if (!(node.Expression is MemberAccessExpressionSyntax memberAccess))
				return;

			if (node.ArgumentList.Arguments.Count != 1)
				return;

			// The symbol must belong to System.Enum and be named HasFlag, so a method named
			// HasFlag on any other type is ignored.
			var symbol = model.GetSymbol(memberAccess);
			if (symbol is null
				|| symbol.ContainingType?.SpecialType != SpecialType.System_Enum
				|| !string.Equals(symbol.Name, "HasFlag"))
			{
				return;
			}

			var argument = node.ArgumentList.Arguments[0];
			if (argument is null)
				return;

			var expression = argument.Expression;
			var leftEnumType = GetTypeSkippingParenthesizeAndBaseEnumCasts(model, memberAccess.Expression);
			var rightEnumType = GetTypeSkippingParenthesizeAndBaseEnumCasts(model, expression);
			if (leftEnumType is null || rightEnumType is null)
				return;

			// A side that still resolves only to Enum, object or a type parameter has no concrete
			// enum type, so there is nothing to compare.
			if (leftEnumType.SpecialType == SpecialType.System_Enum ||
				leftEnumType.SpecialType == SpecialType.System_Object ||
				leftEnumType.TypeKind == TypeKind.TypeParameter ||
				rightEnumType.SpecialType == SpecialType.System_Enum ||
				rightEnumType.SpecialType == SpecialType.System_Object ||
				rightEnumType.TypeKind == TypeKind.TypeParameter)
			{
				return;
			}

			// The verbose message gets the argument's type first, then the receiver's type.
			if (!leftEnumType.EqualsSymbol(rightEnumType))
			{
				results.AppendError(
					this,
					node,
					AnalyzerResources.V3160Message,
					string.Format(AnalyzerResources.V3160MessageVerbose, GetTypeNameWithContainingNamespace(rightEnumType), GetTypeNameWithContainingNamespace(leftEnumType)),
					verboseMessageTemplate: AnalyzerResources.V3160MessageVerbose);
			}
		}

		/// <summary>
		/// Strips parentheses, then recurses through a cast or `as` whose static type is
		/// System.Enum; for example `((Enum)color)` yields the type of `color`. Any other
		/// Enum-typed expression returns Enum itself, which the caller rejects.
		/// </summary>
		private ITypeSymbol GetTypeSkippingParenthesizeAndBaseEnumCasts(SemanticModelAdapter model, ExpressionSyntax expression)
		{
			expression = expression.SkipParenthesize();

			var type = model.GetTypeSymbol(expression);
			if (type is null)
				return null;

			if (type.SpecialType == SpecialType.System_Enum)
			{
				if (expression is CastExpressionSyntax castSyntax)
				{
					return GetTypeSkippingParenthesizeAndBaseEnumCasts(model, castSyntax.Expression);
				}
				else if(expression.Kind() == SyntaxKind.AsExpression)
				{
					if (expression is BinaryExpressionSyntax binaryExpression)
					{
						return GetTypeSkippingParenthesizeAndBaseEnumCasts(model, binaryExpression.Left);
					}
				}
			}
			else if (type.TypeKind == TypeKind.Class || type.TypeKind == TypeKind.Struct)
			{
				// A class or struct stands for the return type of its first implicit conversion
				// operator to an enum, or null when it has none, which makes the caller skip the
				// call.
				return type
					.GetConversionOperatorsDefinitions(TypeSymbolExtensions.ConversionOperatorOfOptions.Implicit)
					.Where(operatorDefinition => operatorDefinition.ReturnType.TypeKind == TypeKind.Enum)
					.Select(operatorDefinition => operatorDefinition.ReturnType)
					.FirstOrDefault();
			}

			return type;
		}

		private string GetTypeNameWithContainingNamespace(ITypeSymbol type)
		{
			// For example "A.B.Flags" gives "B.Flags"; with a single segment, Skip gets a negative
			// count and keeps the whole name.
			var typeNames = type.FullName().Split('.');
			var typeAndContainingNamespace = typeNames
				.Skip(typeNames.Length - 2);

			return string.Join(".", typeAndContainingNamespace);
		}
	}
}
