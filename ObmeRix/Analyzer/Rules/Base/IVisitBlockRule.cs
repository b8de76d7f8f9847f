/*
 * Rule hook for BlockSyntax, a braced statement list, with the semantic model adapter, visit info
 * and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitBlockRule : IRule {
		void VisitBlock(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				BlockSyntax node,
				AnalysisResults results);
	}
}
