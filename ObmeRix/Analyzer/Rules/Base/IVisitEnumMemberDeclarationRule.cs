using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Each single member of an enum, with or without an explicit `= value`.
	/// </summary>
	public interface IVisitEnumMemberDeclarationRule : IRule {
		void VisitEnumMemberDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				EnumMemberDeclarationSyntax node,
				AnalysisResults results);
	}
}
