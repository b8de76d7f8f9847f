using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Hook for a documentation cref that names a conversion operator, such as `implicit operator
	/// int`.
	/// </summary>
	public interface IVisitConversionOperatorMemberCrefRule : IRule {
		void VisitConversionOperatorMemberCref(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ConversionOperatorMemberCrefSyntax node,
				AnalysisResults results);
	}
}
