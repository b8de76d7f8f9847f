using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A deconstructing foreach such as `foreach (var (a, b) in pairs)`.
	/// </summary>
	public interface IVisitForEachVariableStatementRule : IRule {
		void VisitForEachVariableStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ForEachVariableStatementSyntax node,
				AnalysisResults results);
	}
}
