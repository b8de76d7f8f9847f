using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect switch statement sections, adding findings to results.
	/// </summary>
	public interface IVisitSwitchSectionRule : IRule {
		void VisitSwitchSection(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				SwitchSectionSyntax node,
				AnalysisResults results);
	}
}
