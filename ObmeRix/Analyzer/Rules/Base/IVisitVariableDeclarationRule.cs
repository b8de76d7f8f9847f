using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect variable declarations, adding any findings to results.
	/// </summary>
	public interface IVisitVariableDeclarationRule : IRule {
		void VisitVariableDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				VariableDeclarationSyntax node,
				AnalysisResults results);
	}
}
