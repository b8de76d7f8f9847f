using BelraVex.EVBENORStudio.
		Analyzer.Core;
using BelraVex.EVBENORStudio.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.EVBENORStudio.
		Analyzer.Rules.Base {
	/// <summary>
	/// int[][] gives a single ArrayType holding two rank specifiers.
	/// </summary>
	public interface IVisitArrayTypeRule : IRule {
		void VisitArrayType(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ArrayTypeSyntax node,
				AnalysisResults results);
	}
}
