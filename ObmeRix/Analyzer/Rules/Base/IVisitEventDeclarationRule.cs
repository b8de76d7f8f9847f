using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An event with explicit `add` and `remove` accessors; field-like events use another node.
	/// </summary>
	public interface IVisitEventDeclarationRule : IRule {
		void VisitEventDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				EventDeclarationSyntax node,
				AnalysisResults results);
	}
}
