/*
 * Rule hook for AccessorListSyntax, the braced accessor block of a property, indexer or event,
 * with model and results.
 */
using BelraVex.ObmeRix.
	Analyzer.Core;
using BelraVex.ObmeRix.
	Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitAccessorListRule : IRule {
		void VisitAccessorList(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AccessorListSyntax node,
				AnalysisResults results);
	}
}
