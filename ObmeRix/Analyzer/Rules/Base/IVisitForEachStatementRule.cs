using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A foreach with a single iteration variable; the deconstructing form uses another node.
	/// </summary>
	public interface IVisitForEachStatementRule : IRule {
		void VisitForEachStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ForEachStatementSyntax node,
				AnalysisResults results);
	}
}
