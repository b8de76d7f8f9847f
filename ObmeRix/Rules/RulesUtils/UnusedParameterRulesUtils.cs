using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Rules.RulesUtils
{
	internal static class UnusedParameterRulesUtils
	{
		/// <summary>
		/// The parameters whose passed value the body never reads: never named in it (gray), or
		/// named only as the target of a plain assignment or an out argument (green). A use in
		/// the other nodes (a constructor initializer, …) or a mention in the attributes (its name
		/// or nameof) keeps a parameter. Null when there is no body, more than maxParametersCount
		/// parameters (generated code), or no such parameter.
		/// </summary>
		public static List<ParameterSyntax> GetUnusedParametrsOrNull(SyntaxNode body, List<ParameterSyntax> parameters, List<AttributeSyntax> attributes,
			SemanticModelAdapter model, VisitInfo visitInfo, IEnumerable<SyntaxNode> otherUsageNodes, int maxParametersCount)
		{
			if (body == null || parameters.Count == 0 || parameters.Count > maxParametersCount)
				return null;

			var names = new[] { body }.Concat(otherUsageNodes ?? Enumerable.Empty<SyntaxNode>())
				.SelectMany(node => node.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>())
				.ToList();
			var attributeTexts = (attributes ?? new List<AttributeSyntax>()).Select(attribute => attribute.ToString()).ToList();

			var unused = new List<ParameterSyntax>();
			foreach (var parameter in parameters)
			{
				var symbol = model.GetDeclaredSymbol(parameter);
				var name = parameter.Identifier.ValueText;
				if (symbol == null || attributeTexts.Any(text => text.Contains(name)))
					continue;

				var isRead = names.Any(identifier => identifier.Identifier.ValueText == name
					&& SymbolEqualityComparer.Default.Equals(model.GetSymbol(identifier), symbol)
					&& !IsOnlyWritten(identifier));
				if (!isRead)
					unused.Add(parameter);
			}

			return unused.Count == 0 ? null : unused;
		}

		private static bool IsOnlyWritten(ExpressionSyntax identifier)
		{
			var node = (SyntaxNode)identifier;
			while (node.Parent is ParenthesizedExpressionSyntax)
				node = node.Parent;

			return node.Parent is AssignmentExpressionSyntax assignment && assignment.IsKind(SyntaxKind.SimpleAssignmentExpression) && assignment.Left == node
				|| node.Parent is ArgumentSyntax argument && argument.RefKindKeyword.IsKind(SyntaxKind.OutKeyword);
		}
	}
}
