using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect property declarations, adding any findings to results.
	/// </summary>
	public interface IVisitPropertyDeclarationRule : IRule {
		void VisitPropertyDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				PropertyDeclarationSyntax node,
				AnalysisResults results);
	}
}
