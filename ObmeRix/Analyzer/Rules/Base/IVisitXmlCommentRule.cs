using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect XML comments, adding findings to results.
	/// </summary>
	public interface IVisitXmlCommentRule : IRule {
		void VisitXmlComment(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				XmlCommentSyntax node,
				AnalysisResults results);
	}
}
