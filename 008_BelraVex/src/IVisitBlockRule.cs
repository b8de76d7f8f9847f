using BelraVex.EVBENORStudio.
		Analyzer.Core;
using BelraVex.EVBENORStudio.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.EVBENORStudio.
		Analyzer.Rules.Base {
	/// <summary>
	/// A { } body, including nested and empty blocks.
	/// </summary>
	public interface IVisitBlockRule : IRule {
		void VisitBlock(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				BlockSyntax node,
				AnalysisResults results);
	}
}
