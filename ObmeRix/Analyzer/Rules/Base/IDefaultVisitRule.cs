using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.
	Analyzer.Core;
using BelraVex.ObmeRix.
	Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Interface which allows to register the rule to be
	/// executed as different types of nodes are visited.
	/// </summary>
	public interface IDefaultVisitRule : IRule {
		/// <summary>
		/// The node is typed only as SyntaxNode; check its Kind before casting.
		/// </summary>
		void DefaultVisit(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				SyntaxNode node,
				AnalysisResults results);
	}
}
