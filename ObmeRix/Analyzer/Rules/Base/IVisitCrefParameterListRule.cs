using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The parenthesised parameter list in a cref such as `M(int, string)`; indexer crefs use
	/// brackets.
	/// </summary>
	public interface IVisitCrefParameterListRule : IRule {
		void VisitCrefParameterList(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CrefParameterListSyntax node,
				AnalysisResults results);
	}
}
