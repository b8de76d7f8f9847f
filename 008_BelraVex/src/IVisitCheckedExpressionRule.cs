using BelraVex.EVBENORStudio.
		Analyzer.Core;
using BelraVex.EVBENORStudio.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.EVBENORStudio.
		Analyzer.Rules.Base {
	/// <summary>
	/// checked(e) or unchecked(e), told apart by Kind.
	/// </summary>
	public interface IVisitCheckedExpressionRule : IRule {
		void VisitCheckedExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CheckedExpressionSyntax node,
				AnalysisResults results);
	}
}
