using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A field-like event such as `event EventHandler E;`, which may declare several events.
	/// </summary>
	public interface IVisitEventFieldDeclarationRule : IRule {
		void VisitEventFieldDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				EventFieldDeclarationSyntax node,
				AnalysisResults results);
	}
}
