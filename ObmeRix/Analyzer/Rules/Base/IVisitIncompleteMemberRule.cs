using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The parser emits this for a member it cannot complete, such as a type with no member name.
	/// </summary>
	public interface IVisitIncompleteMemberRule : IRule {
		void VisitIncompleteMember(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				IncompleteMemberSyntax node,
				AnalysisResults results);
	}
}
