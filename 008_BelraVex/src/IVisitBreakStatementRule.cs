using BelraVex.EVBENORStudio.
		Analyzer.Core;
using BelraVex.EVBENORStudio.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.EVBENORStudio.
		Analyzer.Rules.Base {
	/// <summary>
	/// break; inside loops and switch sections; yield break is a different node.
	/// </summary>
	public interface IVisitBreakStatementRule : IRule {
		void VisitBreakStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				BreakStatementSyntax node,
				AnalysisResults results);
	}
}
