/*
 * Rule hook for each AttributeArgumentSyntax, a positional or named argument inside an attribute's
 * parentheses, with model and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitAttributeArgumentRule : IRule {
		void VisitAttributeArgument(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AttributeArgumentSyntax node,
				AnalysisResults results);
	}
}
