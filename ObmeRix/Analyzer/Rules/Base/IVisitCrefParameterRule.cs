using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// One parameter type inside a cref parameter list, possibly carrying `ref`, `out` or `in`.
	/// </summary>
	public interface IVisitCrefParameterRule : IRule {
		void VisitCrefParameter(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CrefParameterSyntax node,
				AnalysisResults results);
	}
}
