using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect local declaration statements, adding any findings to
	/// results.
	/// </summary>
	public interface IVisitLocalDeclarationStatementRule : IRule {
		void VisitLocalDeclarationStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				LocalDeclarationStatementSyntax node,
				AnalysisResults results);
	}
}
