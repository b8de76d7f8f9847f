using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An `interface` type declaration, including its base interface list.
	/// </summary>
	public interface IVisitInterfaceDeclarationRule : IRule {
		void VisitInterfaceDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				InterfaceDeclarationSyntax node,
				AnalysisResults results);
	}
}
