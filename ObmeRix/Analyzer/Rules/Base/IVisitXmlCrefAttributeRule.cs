using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect XML cref attributes, adding findings to results.
	/// </summary>
	public interface IVisitXmlCrefAttributeRule : IRule {
		void VisitXmlCrefAttribute(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				XmlCrefAttributeSyntax node,
				AnalysisResults results);
	}
}
