using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect namespace declarations, adding any findings to results.
	/// </summary>
	public interface IVisitNamespaceDeclarationRule : IRule {
		void VisitNamespaceDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				NamespaceDeclarationSyntax node,
				AnalysisResults results);
	}
}
