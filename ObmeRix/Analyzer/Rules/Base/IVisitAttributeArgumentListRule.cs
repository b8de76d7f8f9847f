/*
 * Rule hook for AttributeArgumentListSyntax, the parenthesized argument list of one attribute,
 * with the semantic model adapter, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitAttributeArgumentListRule : IRule {
		void VisitAttributeArgumentList(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AttributeArgumentListSyntax node,
				AnalysisResults results);
	}
}
