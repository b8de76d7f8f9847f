using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public partial class V3120CSharpRule
	{
		/// <summary>
		/// Whether the variable can get a new value outside the loop's own code: a field or property
		/// that is not private, or a private one written in another member of its type (or whose
		/// type is not known). Locals and parameters change only where the loop can see it.
		/// </summary>
		bool IsExternalChangedVariable(SemanticModelAdapter model, SyntaxNode node)
		{
			var symbol = model.GetSymbol(node);
			if (symbol == null || (symbol.Kind != SymbolKind.Field && symbol.Kind != SymbolKind.Property))
				return false;

			var member = node.FirstAncestorOrSelf<MemberDeclarationSyntax>();
			var type = node.FirstAncestorOrSelf<TypeDeclarationSyntax>();
			return IsVarChangedInClass(model, GetState(node), member, type, node) != false;
		}
	}
}
