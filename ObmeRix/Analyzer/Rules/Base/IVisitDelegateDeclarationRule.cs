using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A named `delegate` type declaration; anonymous methods and lambdas are different node kinds.
	/// </summary>
	public interface IVisitDelegateDeclarationRule : IRule {
		void VisitDelegateDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				DelegateDeclarationSyntax node,
				AnalysisResults results);
	}
}
