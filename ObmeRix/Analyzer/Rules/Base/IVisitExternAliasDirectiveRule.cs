using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An `extern alias X;` directive, which must appear before any using directive.
	/// </summary>
	public interface IVisitExternAliasDirectiveRule : IRule {
		void VisitExternAliasDirective(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ExternAliasDirectiveSyntax node,
				AnalysisResults results);
	}
}
