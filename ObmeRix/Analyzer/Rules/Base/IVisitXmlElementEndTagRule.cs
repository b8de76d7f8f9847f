using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect XML element end tags, adding findings to results.
	/// </summary>
	public interface IVisitXmlElementEndTagRule : IRule {
		void VisitXmlElementEndTag(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				XmlElementEndTagSyntax node,
				AnalysisResults results);
	}
}
