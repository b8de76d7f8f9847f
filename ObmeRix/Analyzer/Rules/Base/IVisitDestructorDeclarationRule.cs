using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A finalizer declared as `~Name()`, which Roslyn calls a destructor declaration.
	/// </summary>
	public interface IVisitDestructorDeclarationRule : IRule {
		void VisitDestructorDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				DestructorDeclarationSyntax node,
				AnalysisResults results);
	}
}
