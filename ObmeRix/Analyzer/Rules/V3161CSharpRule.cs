/*
 * Reports calls to object.ReferenceEquals where at least one argument is not a plain
 * reference-typed expression. GetExpressionTypeKind classifies each argument. For reference-typed
 * expressions it walks back through casts and 'as' to the expression before the conversion to a
 * reference type, and it stops at a user-defined explicit conversion. The visitor skips a null
 * literal compared with a nullable value, picks a severity level from the pair of kinds, and
 * passes the kinds to ConstructErrorMessageInfo. That method builds the short message, the verbose
 * message and the verbose template, naming the argument or arguments that caused the report.
 */
using System;
using System.Diagnostics.CodeAnalysis;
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
	public class V3161CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule
	{
		public AnalyzerType AnalyzerType => AnalyzerType.General;
		
		public string ErrorCode => errorCode;
		private const string errorCode = "V3161";

		public uint Level => 1;

		public uint CWEId => 686;

		public void VisitInvocationExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			InvocationExpressionSyntax node,
			AnalysisResults results)
		{
			var invokedSymbol = model.GetSymbol(node.Expression);

			// A null symbol fails this test through the null-conditional chain, so unresolved
			// calls return here; a match needs a member named ReferenceEquals whose containing
			// type is object.
			if (invokedSymbol?.ContainingType?.SpecialType != SpecialType.System_Object
			 || !string.Equals(invokedSymbol.Name, "ReferenceEquals"))
				return;

			if (!TryGetArguments(node, out var firstArgument, out var secondArgument))
				return;

			var firstExpression = firstArgument.Expression;
			var secondExpression = secondArgument.Expression;

			// The out values receive the innermost expression reached through casts; they are used
			// only for the text of the messages.
			ExpressionTypeKind firstKind = GetExpressionTypeKind(model,
				firstExpression, out var firstBeforeCast);
			ExpressionTypeKind secondKind = GetExpressionTypeKind(model,
				secondExpression, out var secondBeforeCast);

			// this is the pattern used to avoid boxing
			if ((firstExpression.IsKind(SyntaxKind.NullLiteralExpression)
				&& secondKind is ExpressionTypeKind.NullableValueType)
				|| (firstKind is ExpressionTypeKind.NullableValueType
				&& secondExpression.IsKind(SyntaxKind.NullLiteralExpression)))
				return;

			// Nothing is reported when both arguments classify as reference types; the level then
			// starts at the rule's default of 1.
			if (firstKind != ExpressionTypeKind.ReferenceType
				|| secondKind != ExpressionTypeKind.ReferenceType)
			{
				var level = Level;

				// Level 3 when one argument has AnyType and the other is not a value type, e.g. T
				// with string. Level 2 when neither is a non-nullable value type, e.g. int? with
				// object, or T with int?. Otherwise it stays 1, e.g. int with object.
				if ((firstKind == ExpressionTypeKind.AnyType && !IsValueType(secondKind))
					|| (secondKind == ExpressionTypeKind.AnyType && !IsValueType(firstKind)))
				{
					level = 3;
				}
				else if (firstKind != ExpressionTypeKind.NonNullableValueType
					&& secondKind != ExpressionTypeKind.NonNullableValueType)
				{
					level = 2;
				}

				var messageInfo = ConstructErrorMessageInfo(
					firstKind, secondKind, firstBeforeCast, secondBeforeCast);
				
				results.AppendError(
					this,
					node,
					messageInfo.message,
					messageInfo.verboseMessage,
					level,
					verboseMessageTemplate: messageInfo.verboseMessageFormat);
			}
		}

		private static bool IsValueType(ExpressionTypeKind typeKind) =>
			typeKind is ExpressionTypeKind.NullableValueType or ExpressionTypeKind.NonNullableValueType;

		/// <summary>
		/// Succeeds only for exactly two arguments, taken in the order they are written.
		/// </summary>
		private static bool TryGetArguments(InvocationExpressionSyntax invocationSyntax,
			[NotNullWhen(true)] out ArgumentSyntax? firstArgument,
			[NotNullWhen(true)] out ArgumentSyntax? secondArgument)
		{
			firstArgument = null;
			secondArgument = null;

			var arguments = invocationSyntax.ArgumentList.Arguments;
			if (arguments.Count != 2)
				return false;

			firstArgument = arguments[0];
			secondArgument = arguments[1];

			return firstArgument != null && secondArgument != null;
		}

		/// <summary>
		/// A null literal and an expression with no resolvable type both count as reference types.
		/// For a reference-typed expression, one cast or 'as' is removed per recursive call. For
		/// example, (object)(object)i with an int i ends at i, returning NonNullableValueType and
		/// reporting i as the expression before the cast.
		/// </summary>
		private static ExpressionTypeKind GetExpressionTypeKind(SemanticModelAdapter model,
			ExpressionSyntax startExpression, out ExpressionSyntax expressionBeforeCastToReference)
		{
			var parenthesizedExpression = startExpression.SkipParenthesize();
			expressionBeforeCastToReference = parenthesizedExpression;

			// Checked before the type lookup, so a null argument always classifies as a reference.
			if (parenthesizedExpression.IsKind(SyntaxKind.NullLiteralExpression))
				return ExpressionTypeKind.ReferenceType;

			var typeSymbol = model.GetTypeSymbol(parenthesizedExpression);

			if (typeSymbol == null)
				return ExpressionTypeKind.ReferenceType;

			if (typeSymbol.IsReferenceType)
			{
				var expression = SkipOneCastAndAsOrReturnNull(parenthesizedExpression);

				if (expression == null)
					return ExpressionTypeKind.ReferenceType;

				var expressionSymbol = model.GetTypeSymbol(expression);

				if (expressionSymbol == null)
					return ExpressionTypeKind.ReferenceType;

				// A user-defined explicit conversion may produce a genuine reference object, so
				// the walk stops and the expression counts as a reference.
				if (IsCastOverridden(expressionSymbol, typeSymbol))
					return ExpressionTypeKind.ReferenceType;

				return GetExpressionTypeKind(model, expression,
					out expressionBeforeCastToReference);
			}

			if (typeSymbol.IsValueType)
			{
				// A value-typed type parameter is grouped with Nullable<T> as NullableValueType
				// rather than NonNullableValueType.
				if (typeSymbol.TypeKind == TypeKind.TypeParameter
					|| typeSymbol.IsNullable())
				{
					return ExpressionTypeKind.NullableValueType;
				}

				return ExpressionTypeKind.NonNullableValueType;
			}

			// Reached when the type is neither a reference type nor a value type, such as an
			// unconstrained type parameter.
			return ExpressionTypeKind.AnyType;
		}

		/// <summary>
		/// True when the source type has an explicit operator, as returned by the helper, whose
		/// return type is the target, or when the target has one taking exactly one parameter of
		/// the source type.
		/// </summary>
		private static bool IsCastOverridden(ITypeSymbol typeCastFrom, ITypeSymbol typeCastTo)
		{
			foreach (var method in typeCastFrom.GetConversionOperatorsDefinitions(
				TypeSymbolExtensions.ConversionOperatorOfOptions.Explicit))
			{
				if (method.ReturnType?.EqualsSymbol(typeCastTo) == true)
					return true;
			}

			// can be cast by operator "explicit"
			foreach (var method in typeCastTo.GetConversionOperatorsDefinitions(
				TypeSymbolExtensions.ConversionOperatorOfOptions.Explicit))
			{
				var parameters = method.Parameters;
				if (parameters.Length == 1
					&& parameters[0].Type?.EqualsSymbol(typeCastFrom) == true)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the operand of a single cast or the left side of an 'as' expression; null
		/// otherwise, which ends the recursion in GetExpressionTypeKind.
		/// </summary>
		private static ExpressionSyntax? SkipOneCastAndAsOrReturnNull(ExpressionSyntax? expression)
		{
			expression = expression.SkipParenthesize();

			if (expression is CastExpressionSyntax cast)
				return cast.Expression;

			if (expression.Kind() == SyntaxKind.AsExpression)
			{
				if (expression is BinaryExpressionSyntax @as)
					return @as.Left;
			}

			return null;
		}

		/// <summary>
		/// Holds the short message with a descriptive argument name, the verbose message with
		/// quoted source text, and the verbose template with quoted placeholders.
		/// </summary>
		private struct ErrorMessageInfo
		{
			public string message;
			public string verboseMessage;
			public string verboseMessageFormat;
		}

		/// <summary>
		/// ReferenceType shares the value 3 with UnknownType, so both names compare equal and
		/// denote the same classification.
		/// </summary>
		private enum ExpressionTypeKind
		{
			UnknownType = 3,
			ReferenceType = UnknownType,
			NonNullableValueType = 0,
			NullableValueType = 1,
			AnyType = 2
		}

		/// <summary>
		/// The kind chosen for the message follows a fixed priority: non-nullable value types
		/// first, then nullable value types, then the generic AnyType wording. For example, int
		/// with int? names only the first argument.
		/// </summary>
		private static ErrorMessageInfo ConstructErrorMessageInfo(ExpressionTypeKind firstArgumentKind,
			ExpressionTypeKind secondArgumentKind, ExpressionSyntax firstArgument,
			ExpressionSyntax secondArgument)
		{
			// The caller always chooses a kind that f or g holds. In the AnyType case that holds
			// because both kinds are then reference or AnyType and not both reference, so the
			// final else can assume g matches.
			ErrorMessageInfo ConstructResult(string baseMessage,
				ExpressionTypeKind f, ExpressionTypeKind g,
				ExpressionTypeKind kindForComparison,
				string? baseMessagePlural = null)
			{
				baseMessagePlural ??= baseMessage;

				string name, format, completedArguments;

				if (f == kindForComparison
					&& g == kindForComparison)
				{
					name = AnalyzerResources.V3161MessageBothArguments;
					format = "'{0}' and '{1}'";

					// The syntax nodes format as their source text, so ReferenceEquals(x, y)
					// becomes 'x' and 'y'.
					completedArguments = string.Format(format, firstArgument, secondArgument);

					// The plural wording is used only when both arguments match; for the
					// value-type cases it equals the singular one.
					baseMessage = baseMessagePlural;
				}
				else if (f == kindForComparison)
				{
					name = AnalyzerResources.V3161MessageTheFirstArgument;
					format = "'{0}'";

					completedArguments = string.Format(format, firstArgument);
				}
				else
				{
					name = AnalyzerResources.V3161MessageTheSecondArgument;
					format = "'{0}'";

					completedArguments = string.Format(format, secondArgument);
				}

				// The same base message is filled three ways: with the descriptive name, with the
				// quoted source text, and with the quoted placeholder format.
				return new ErrorMessageInfo
				{
					message = string.Format(baseMessage, name),
					verboseMessage = string.Format(baseMessage, completedArguments),
					verboseMessageFormat = string.Format(baseMessage, format)
				};
			}

			if (firstArgumentKind == ExpressionTypeKind.NonNullableValueType
				|| secondArgumentKind == ExpressionTypeKind.NonNullableValueType)
			{
				return ConstructResult(AnalyzerResources.V3161MessageBase,
					firstArgumentKind, secondArgumentKind,
					ExpressionTypeKind.NonNullableValueType);
			}

			if (firstArgumentKind == ExpressionTypeKind.NullableValueType
				|| secondArgumentKind == ExpressionTypeKind.NullableValueType)
			{
				return ConstructResult(AnalyzerResources.V3161MessageBase,
					firstArgumentKind, secondArgumentKind,
					ExpressionTypeKind.NullableValueType);
			}

			return ConstructResult(
				AnalyzerResources.V3161MessageBaseGeneric,
				firstArgumentKind, secondArgumentKind,
				ExpressionTypeKind.AnyType,
				AnalyzerResources.V3161MessageBaseGenericPlural);
		}
	}
}
