using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect type parameter lists, adding findings to results.
	/// </summary>
	public interface IVisitTypeParameterListRule : IRule {
		void VisitTypeParameterList(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				TypeParameterListSyntax node,
				AnalysisResults results);
	}
}
