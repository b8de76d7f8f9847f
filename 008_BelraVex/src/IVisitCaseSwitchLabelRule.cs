using BelraVex.EVBENORStudio.
		Analyzer.Core;
using BelraVex.EVBENORStudio.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.EVBENORStudio.
		Analyzer.Rules.Base {
	/// <summary>
	/// Only case constant:, since pattern cases and default: are different label nodes.
	/// </summary>
	public interface IVisitCaseSwitchLabelRule : IRule {
		void VisitCaseSwitchLabel(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CaseSwitchLabelSyntax node,
				AnalysisResults results);
	}
}
