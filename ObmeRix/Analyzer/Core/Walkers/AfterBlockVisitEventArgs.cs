using System;

using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.
		Analyzer.Core.Walkers {
	/// <summary>
	/// Raised once a node and all its children have been walked: the rules that subscribed while
	/// visiting the node report what they collected under it.
	/// </summary>
	public class AfterBlockVisitEventArgs : EventArgs {
		public VisitInfo VisitInfo { get; }
		public SyntaxNode Node => VisitInfo.Node;
		public SemanticModelAdapter Model => VisitInfo.Model;
		public AnalysisResults Results => VisitInfo.Results;

		public AfterBlockVisitEventArgs(VisitInfo visitInfo) {
			VisitInfo = visitInfo;
		}
	}
}
