using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// One field declaration may declare several variables at once, as in `int a, b;`.
	/// </summary>
	public interface IVisitFieldDeclarationRule : IRule {
		void VisitFieldDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				FieldDeclarationSyntax node,
				AnalysisResults results);
	}
}
