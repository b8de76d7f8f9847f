using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect XML CDATA sections, adding findings to results.
	/// </summary>
	public interface IVisitXmlCDataSectionRule : IRule {
		void VisitXmlCDataSection(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				XmlCDataSectionSyntax node,
				AnalysisResults results);
	}
}
