/*
 * Rule hook for AttributeTargetSpecifierSyntax, the target prefix such as assembly: or return: in
 * an attribute list, with model and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitAttributeTargetSpecifierRule : IRule {
		void VisitAttributeTargetSpecifier(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AttributeTargetSpecifierSyntax node,
				AnalysisResults results);
	}
}
