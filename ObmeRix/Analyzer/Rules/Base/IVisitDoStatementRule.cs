using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A `do { } while (...);` loop, whose body runs before the condition.
	/// </summary>
	public interface IVisitDoStatementRule : IRule {
		void VisitDoStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				DoStatementSyntax node,
				AnalysisResults results);
	}
}
