using BelraVex.EVBENORStudio.
		Analyzer.Core;
using BelraVex.EVBENORStudio.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.EVBENORStudio.
		Analyzer.Rules.Base {
	/// <summary>
	/// Root node of a syntax tree, so one call per document walk.
	/// </summary>
	public interface IVisitCompilationUnitRule : IRule {
		void VisitCompilationUnit(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CompilationUnitSyntax node,
				AnalysisResults results);
	}
}
