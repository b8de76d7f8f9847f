using BelraVex.EVBENORStudio.
	Analyzer.Core;
using BelraVex.EVBENORStudio.
	Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.EVBENORStudio.
		Analyzer.Rules.Base {
	/// <summary>
	/// Only the delegate(...) { } form; lambdas are separate node kinds.
	/// </summary>
	public interface IVisitAnonymousMethodExpressionRule : IRule {
		void VisitAnonymousMethodExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AnonymousMethodExpressionSyntax node,
				AnalysisResults results);
	}
}
