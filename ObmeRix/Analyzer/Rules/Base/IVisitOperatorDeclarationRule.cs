using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect operator declarations, adding any findings to results.
	/// </summary>
	public interface IVisitOperatorDeclarationRule : IRule {
		void VisitOperatorDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				OperatorDeclarationSyntax node,
				AnalysisResults results);
	}
}
