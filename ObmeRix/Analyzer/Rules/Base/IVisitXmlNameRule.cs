using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect XML names, adding findings to results.
	/// </summary>
	public interface IVisitXmlNameRule : IRule {
		void VisitXmlName(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				XmlNameSyntax node,
				AnalysisResults results);
	}
}
