using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// For rules checking constructor declarations, both instance and static constructors alike.
	/// </summary>
	public interface IVisitConstructorDeclarationRule : IRule {
		void VisitConstructorDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ConstructorDeclarationSyntax node,
				AnalysisResults results);
	}
}
