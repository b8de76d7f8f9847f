using BelraVex.EVBENORStudio.
		Analyzer.Core;
using BelraVex.EVBENORStudio.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.EVBENORStudio.
		Analyzer.Rules.Base {
	/// <summary>
	/// The (T)e form; e as T is a BinaryExpression instead.
	/// </summary>
	public interface IVisitCastExpressionRule : IRule {
		void VisitCastExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CastExpressionSyntax node,
				AnalysisResults results);
	}
}
