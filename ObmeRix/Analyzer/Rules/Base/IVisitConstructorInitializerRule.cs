using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to see the `: base(...)` or `: this(...)` call after a constructor's
	/// parameters.
	/// </summary>
	public interface IVisitConstructorInitializerRule : IRule {
		void VisitConstructorInitializer(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ConstructorInitializerSyntax node,
				AnalysisResults results);
	}
}
