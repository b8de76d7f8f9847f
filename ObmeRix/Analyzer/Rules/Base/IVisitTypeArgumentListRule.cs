using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect type argument lists, adding findings to results.
	/// </summary>
	public interface IVisitTypeArgumentListRule : IRule {
		void VisitTypeArgumentList(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				TypeArgumentListSyntax node,
				AnalysisResults results);
	}
}
