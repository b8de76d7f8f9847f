using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect empty XML elements, adding findings to results.
	/// </summary>
	public interface IVisitXmlEmptyElementRule : IRule {
		void VisitXmlEmptyElement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				XmlEmptyElementSyntax node,
				AnalysisResults results);
	}
}
