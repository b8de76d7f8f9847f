using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A documentation cref naming an indexer, as in `this[int]`.
	/// </summary>
	public interface IVisitIndexerMemberCrefRule : IRule {
		void VisitIndexerMemberCref(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				IndexerMemberCrefSyntax node,
				AnalysisResults results);
	}
}
