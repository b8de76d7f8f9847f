using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An `enum` type declaration, including any explicit underlying type after the colon.
	/// </summary>
	public interface IVisitEnumDeclarationRule : IRule {
		void VisitEnumDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				EnumDeclarationSyntax node,
				AnalysisResults results);
	}
}
