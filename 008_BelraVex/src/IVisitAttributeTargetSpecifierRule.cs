using BelraVex.EVBENORStudio.
		Analyzer.Core;
using BelraVex.EVBENORStudio.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.EVBENORStudio.
		Analyzer.Rules.Base {
	/// <summary>
	/// The assembly: or return: prefix; lists without one have no such node to visit.
	/// </summary>
	public interface IVisitAttributeTargetSpecifierRule : IRule {
		void VisitAttributeTargetSpecifier(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AttributeTargetSpecifierSyntax node,
				AnalysisResults results);
	}
}
