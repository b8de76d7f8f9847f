using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect type crefs, adding findings to results.
	/// </summary>
	public interface IVisitTypeCrefRule : IRule {
		void VisitTypeCref(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				TypeCrefSyntax node,
				AnalysisResults results);
	}
}
