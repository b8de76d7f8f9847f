using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An if statement; any `else` part is reached through its else clause.
	/// </summary>
	public interface IVisitIfStatementRule : IRule {
		void VisitIfStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				IfStatementSyntax node,
				AnalysisResults results);
	}
}
