using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The `[key]` target of an assignment inside an object initializer, as in `{ [key] = value }`.
	/// </summary>
	public interface IVisitImplicitElementAccessRule : IRule {
		void VisitImplicitElementAccess(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ImplicitElementAccessSyntax node,
				AnalysisResults results);
	}
}
