using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A simple identifier without type arguments; the `var` keyword also appears as this node.
	/// </summary>
	public interface IVisitIdentifierNameRule : IRule {
		void VisitIdentifierName(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				IdentifierNameSyntax node,
				AnalysisResults results);
	}
}
