using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect XML elements, adding findings to results.
	/// </summary>
	public interface IVisitXmlElementRule : IRule {
		void VisitXmlElement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				XmlElementSyntax node,
				AnalysisResults results);
	}
}
