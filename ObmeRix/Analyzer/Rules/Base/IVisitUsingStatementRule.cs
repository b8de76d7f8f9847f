using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect using statements, adding any findings to results.
	/// </summary>
	public interface IVisitUsingStatementRule : IRule {
		void VisitUsingStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				UsingStatementSyntax node,
				AnalysisResults results);
	}
}
