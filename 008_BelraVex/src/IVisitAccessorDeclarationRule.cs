using BelraVex.EVBENORStudio.
	Analyzer.Core;
using BelraVex.EVBENORStudio.
	Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.EVBENORStudio.
		Analyzer.Rules.Base {
	/// <summary>
	/// One get, set, init, add or remove accessor, visited once per accessor.
	/// </summary>
	public interface IVisitAccessorDeclarationRule : IRule {
		void VisitAccessorDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AccessorDeclarationSyntax node,
				AnalysisResults results);
	}
}
