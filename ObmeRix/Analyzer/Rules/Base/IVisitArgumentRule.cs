/*
 * Rule hook for each ArgumentSyntax, one argument with its optional name and ref, out or in
 * keyword.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitArgumentRule : IRule {
		void VisitArgument(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ArgumentSyntax node,
				AnalysisResults results);
	}
}
