using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An indexer declaration, written as `this[...]` with get and set accessors.
	/// </summary>
	public interface IVisitIndexerDeclarationRule : IRule {
		void VisitIndexerDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				IndexerDeclarationSyntax node,
				AnalysisResults results);
	}
}
