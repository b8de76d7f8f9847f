/*
 * Rule hook for each AttributeSyntax, a single attribute name with its optional argument list,
 * plus model and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitAttributeRule : IRule {
		void VisitAttribute(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AttributeSyntax node,
				AnalysisResults results);
	}
}
