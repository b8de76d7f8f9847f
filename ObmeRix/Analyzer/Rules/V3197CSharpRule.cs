/*
 * Flags `Equals(object)` overrides whose first parameter is type-tested, with `is` or `as`,
 * against a source-declared type unrelated to the containing class. `VisitMethodDeclaration`
 * collects the tests and drops those that are negated or that target other variables. It then asks
 * `CheckException` whether each tested type is excused, and `CheckAncestors` whether it is related
 * to the class. Only the last unexcused, unrelated test is reported, and a single related test
 * cancels the report.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using System.Collections.Immutable;
using System.Linq;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3197CSharpRule : ISingleErrorCodeRule, IVisitMethodDeclarationRule
	{
		public string ErrorCode
			=> "V3197";

		public uint Level
			=> 2;

		public uint CWEId
			=> 697;

		public AnalyzerType AnalyzerType
			=> AnalyzerType.Cloud;

		public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
		{
			if (!(model.TryGetSymbol<IMethodSymbol>(node, out var methodSymbol)))
			{
				return;
			}

			// The method must override a method declared on `System.Object` and be named `Equals`,
			// so `Equals` overloads and overrides of other bases are skipped.
			if (!methodSymbol.IsOverride
				|| !methodSymbol.GetOverridenMethods().Any(baseMethod => baseMethod.ContainingType?.FullName() == typeof(object).FullName)
				|| ((ISymbol)methodSymbol).Name != "Equals")
			{
				return;
			}

			var classType = ((ISymbol)methodSymbol).ContainingType;
			if (classType is null)
				return;

			var nodes = node.DescendantNodes();
			// `Union` yields each node once. Pattern and binary expressions are collected
			// separately because `is T x` and `x as T` have different syntax shapes.
			var conditions = nodes.OfType<IsPatternExpressionSyntax>() // x is DateTimeOffset
				.Union<ExpressionSyntax>(nodes.OfType<BinaryExpressionSyntax>()
				.Where(x => x.IsKind(SyntaxKind.IsExpression) || x.IsKind(SyntaxKind.AsExpression))); // x as DateTimeOffset

			SyntaxNode reportNode = null;
			ITypeSymbol reportType = null;
			// Methods with three or more type tests are skipped entirely.
			if (conditions.Count() >= 3)
				return;
			foreach (var item in conditions)
			{
				ExpressionSyntax? checkExpression = null;
				ExpressionSyntax? typeNode = null;
				SyntaxNode reportItem = null;

				// Only declaration patterns such as `x is Money m` give a type node; other
				// patterns leave `typeNode` and `reportItem` unset.
				if (item is IsPatternExpressionSyntax isPattern) // case: x is DateTimeOffset
				{
					checkExpression = isPattern.Expression;
					if (isPattern.Pattern is DeclarationPatternSyntax declaration) // x is DateTimeOffset data
					{
						typeNode = declaration.Type;
						reportItem = declaration;
					}
				}
				else if (item is BinaryExpressionSyntax binaryExpression) // case: x as DateTimeOffset
				{
					checkExpression = binaryExpression.Left;
					typeNode = binaryExpression.Right;
					reportItem = binaryExpression;
				}

				if (CheckCondition(model, node, checkExpression, item))
				{
					continue;
				}

				var typeSymbol = model.GetTypeSymbol(typeNode);
				// For `x as Money?`, the element type `Money` is checked rather than the nullable
				// wrapper.
				if (typeNode is NullableTypeSyntax nullableTypeSyntax) // case: x as DateTimeOffset?
				{
					typeSymbol = model.GetTypeSymbol(nullableTypeSyntax.ElementType);
				}

				if (!CheckException(model, node, typeSymbol, classType))
				{
					// Returning here, rather than continuing, means one test against a base or
					// derived type suppresses any test recorded earlier.
					if (CheckAncestors(model, typeSymbol, classType))
						return;

					reportNode = reportItem;
					reportType = typeSymbol;
				}
			}

			if (reportNode != null)
			{
				// Only the last dotted segment is shown, so `Demo.Money` becomes `Money`.
				var targetType = reportType.FullName().Split('.').Last();
				if (targetType == "")
					return;
				var curType = classType.FullName().Split('.').Last();
				if (curType == "")
					return;
				results.AppendError(this, reportNode, AnalyzerResources.V3197Message,
					string.Format(AnalyzerResources.V3197MessageVerbose, targetType, curType), verboseMessageTemplate: AnalyzerResources.V3197MessageVerbose);
			}
		}

		/// <summary>
		/// Returns true when the tested type should not be reported: it is unresolved or a generic
		/// parameter, it is the first type argument of an interface the class implements (as in
		/// `IEquatable&lt;Money&gt;`), it is declared only in metadata, or it or the class carries
		/// `TypeConverterAttribute`.
		/// </summary>
		private bool CheckException(SemanticModelAdapter model, MethodDeclarationSyntax node, ITypeSymbol? typeNode, ITypeSymbol classTypeSymbol)
		{
			if (typeNode == null || typeNode.Kind == SymbolKind.TypeParameter)
				return true;
			if (CheckInterfaceArgument(typeNode, classTypeSymbol.AllInterfaces))
				return true;
			else if (CheckInfo(typeNode))
				return true;
			else
			{
				var typeConverterParameter = typeNode.GetAttributes().Where(attribute => attribute.AttributeClass.FullName() == "System.ComponentModel.TypeConverterAttribute").Any();
				var typeConverterClass = classTypeSymbol.GetAttributes().Where(attribute => attribute.AttributeClass.FullName() == "System.ComponentModel.TypeConverterAttribute").Any();
				if (typeConverterParameter || typeConverterClass)
					return true;
			}
			return false;
		}

		private bool CheckCondition(SemanticModelAdapter model, MethodDeclarationSyntax node, ExpressionSyntax expr, ExpressionSyntax item)
		{
			if (IsInsideLogicalNotExpression(item))
				return true;
			// Tests on anything other than the first parameter, such as fields or locals, are
			// ignored.
			if (!(SyntaxNodeUtils.AreNodesTheSameVariable(model, expr, node.ParameterList.Parameters.First())))
			{
				return true;
			}
			return false;
		}

		private bool CheckAncestors(SemanticModelAdapter model, ITypeSymbol typeNode, ITypeSymbol classType)
		{
			return classType.IsSubclassOf(model, typeNode) || typeNode.IsSubclassOf(model, classType);
		}

		private bool CheckInfo(ITypeSymbol? typeNode)
		{
			if (typeNode == null)
				return true;
			// Types with no declaring syntax come from referenced assemblies, so library types are
			// excused.
			return typeNode.DeclaringSyntaxReferences.Length == 0;
		}

		private bool CheckInterfaceArgument(ITypeSymbol typeNode, ImmutableArray<INamedTypeSymbol> interfaceArr)
		{
			if (interfaceArr.Length == 0 || typeNode == null)
				return false;
			var res = false;
			foreach (var item in interfaceArr)
			{
				// Only the first type argument is compared; non-generic interfaces yield null and
				// never match.
				if (typeNode.Equals(item.TypeArguments.FirstOrDefault(), SymbolEqualityComparer.Default))
					res = true;
			}
			return res;
		}

		/// <summary>
		/// Walks up to the enclosing method, so `!(obj is Money)` at any nesting depth counts as
		/// negated.
		/// </summary>
		private bool IsInsideLogicalNotExpression(SyntaxNode item)
		{
			var parent = item.Parent;

			while (!(parent is MethodDeclarationSyntax))
			{
				if (parent.IsKind(SyntaxKind.LogicalNotExpression))
					return true;
				parent = parent.Parent;
			}

			return false;
		}
	}
}
