using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect variable declarators, adding any findings to results.
	/// </summary>
	public interface IVisitVariableDeclaratorRule : IRule {
		void VisitVariableDeclarator(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				VariableDeclaratorSyntax node,
				AnalysisResults results);
	}
}
