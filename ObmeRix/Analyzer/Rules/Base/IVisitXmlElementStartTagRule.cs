using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect XML element start tags, adding findings to results.
	/// </summary>
	public interface IVisitXmlElementStartTagRule : IRule {
		void VisitXmlElementStartTag(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				XmlElementStartTagSyntax node,
				AnalysisResults results);
	}
}
