using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The `IFoo.` prefix on a member that implements an interface member explicitly.
	/// </summary>
	public interface IVisitExplicitInterfaceSpecifierRule : IRule {
		void VisitExplicitInterfaceSpecifier(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ExplicitInterfaceSpecifierSyntax node,
				AnalysisResults results);
	}
}
