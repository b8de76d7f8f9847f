using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A `fixed` statement that pins memory for pointer access in unsafe code.
	/// </summary>
	public interface IVisitFixedStatementRule : IRule {
		void VisitFixedStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				FixedStatementSyntax node,
				AnalysisResults results);
	}
}
