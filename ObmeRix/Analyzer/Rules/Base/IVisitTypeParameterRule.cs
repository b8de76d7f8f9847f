using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect type parameters, adding any findings to results.
	/// </summary>
	public interface IVisitTypeParameterRule : IRule {
		void VisitTypeParameter(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				TypeParameterSyntax node,
				AnalysisResults results);
	}
}
