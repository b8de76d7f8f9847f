using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect method declarations, adding any findings to results.
	/// </summary>
	public interface IVisitMethodDeclarationRule : IRule {
		void VisitMethodDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				MethodDeclarationSyntax node,
				AnalysisResults results);
	}
}
