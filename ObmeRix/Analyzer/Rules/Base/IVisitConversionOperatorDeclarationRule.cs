using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Covers user-defined `implicit operator` and `explicit operator` declarations, not ordinary
	/// operator overloads.
	/// </summary>
	public interface IVisitConversionOperatorDeclarationRule : IRule {
		void VisitConversionOperatorDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ConversionOperatorDeclarationSyntax node,
				AnalysisResults results);
	}
}
