using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The `default:` label of a switch statement section, not a switch expression arm.
	/// </summary>
	public interface IVisitDefaultSwitchLabelRule : IRule {
		void VisitDefaultSwitchLabel(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				DefaultSwitchLabelSyntax node,
				AnalysisResults results);
	}
}
