using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitDocumentationCommentTriviaRule : IRule {
		void VisitDocumentationCommentTrivia(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				DocumentationCommentTriviaSyntax node,
				AnalysisResults results);
	}
}
