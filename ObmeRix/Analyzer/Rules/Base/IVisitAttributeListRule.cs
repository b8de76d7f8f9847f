/*
 * Rule hook for AttributeListSyntax, one bracketed group of attributes with its optional target,
 * plus model, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitAttributeListRule : IRule {
		void VisitAttributeList(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AttributeListSyntax node,
				AnalysisResults results);
	}
}
