using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect XML prefixes, adding findings to results.
	/// </summary>
	public interface IVisitXmlPrefixRule : IRule {
		void VisitXmlPrefix(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				XmlPrefixSyntax node,
				AnalysisResults results);
	}
}
