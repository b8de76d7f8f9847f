using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A top-level statement outside any type, in a script or a top-level program.
	/// </summary>
	public interface IVisitGlobalStatementRule : IRule {
		void VisitGlobalStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				GlobalStatementSyntax node,
				AnalysisResults results);
	}
}
