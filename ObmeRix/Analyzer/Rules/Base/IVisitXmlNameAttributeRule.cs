using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect XML name attributes, adding findings to results.
	/// </summary>
	public interface IVisitXmlNameAttributeRule : IRule {
		void VisitXmlNameAttribute(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				XmlNameAttributeSyntax node,
				AnalysisResults results);
	}
}
