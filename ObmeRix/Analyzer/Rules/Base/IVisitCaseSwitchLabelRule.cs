/*
 * Rule hook for CaseSwitchLabelSyntax, a case label with a constant value, with model, visit info
 * and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitCaseSwitchLabelRule : IRule {
		void VisitCaseSwitchLabel(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CaseSwitchLabelSyntax node,
				AnalysisResults results);
	}
}
