using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The square-bracket parameter list in a cref to an indexer, as in `this[int]`.
	/// </summary>
	public interface IVisitCrefBracketedParameterListRule : IRule {
		void VisitCrefBracketedParameterList(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CrefBracketedParameterListSyntax node,
				AnalysisResults results);
	}
}
