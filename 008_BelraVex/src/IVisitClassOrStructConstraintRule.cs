using BelraVex.EVBENORStudio.
		Analyzer.Core;
using BelraVex.EVBENORStudio.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.EVBENORStudio.
		Analyzer.Rules.Base {
	/// <summary>
	/// where T : class or where T : struct, told apart by Kind.
	/// </summary>
	public interface IVisitClassOrStructConstraintRule : IRule {
		void VisitClassOrStructConstraint(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ClassOrStructConstraintSyntax node,
				AnalysisResults results);
	}
}
