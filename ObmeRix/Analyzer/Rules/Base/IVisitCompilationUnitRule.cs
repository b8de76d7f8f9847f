/*
 * Rule hook for CompilationUnitSyntax, the root node of one source file, with model, visit info
 * and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitCompilationUnitRule : IRule {
		void VisitCompilationUnit(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CompilationUnitSyntax node,
				AnalysisResults results);
	}
}
