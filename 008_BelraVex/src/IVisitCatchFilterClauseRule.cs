using BelraVex.EVBENORStudio.
		Analyzer.Core;
using BelraVex.EVBENORStudio.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.EVBENORStudio.
		Analyzer.Rules.Base {
	/// <summary>
	/// The when (condition) exception filter attached to a catch clause.
	/// </summary>
	public interface IVisitCatchFilterClauseRule : IRule {
		void VisitCatchFilterClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CatchFilterClauseSyntax node,
				AnalysisResults results);
	}
}
