using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect struct declarations, adding any findings to results.
	/// </summary>
	public interface IVisitStructDeclarationRule : IRule {
		void VisitStructDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				StructDeclarationSyntax node,
				AnalysisResults results);
	}
}
