using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect throw statements, adding any findings to results.
	/// </summary>
	public interface IVisitThrowStatementRule : IRule {
		void VisitThrowStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ThrowStatementSyntax node,
				AnalysisResults results);
	}
}
