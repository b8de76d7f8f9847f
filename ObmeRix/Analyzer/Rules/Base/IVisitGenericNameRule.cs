using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A name with a type argument list, such as `List&lt;int&gt;`.
	/// </summary>
	public interface IVisitGenericNameRule : IRule {
		void VisitGenericName(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				GenericNameSyntax node,
				AnalysisResults results);
	}
}
