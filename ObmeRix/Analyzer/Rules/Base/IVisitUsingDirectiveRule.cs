using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect using directives, adding any findings to results.
	/// </summary>
	public interface IVisitUsingDirectiveRule : IRule {
		void VisitUsingDirective(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				UsingDirectiveSyntax node,
				AnalysisResults results);
	}
}
