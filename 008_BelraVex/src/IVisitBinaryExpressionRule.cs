using BelraVex.EVBENORStudio.
		Analyzer.Core;
using BelraVex.EVBENORStudio.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.EVBENORStudio.
		Analyzer.Rules.Base {
	/// <summary>
	/// &amp;&amp;, ||, ??, as and is Type are here too, distinguished by Kind.
	/// </summary>
	public interface IVisitBinaryExpressionRule : IRule {
		void VisitBinaryExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				BinaryExpressionSyntax node,
				AnalysisResults results);
	}
}
