using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Interface to implement on a Rule class to indicate that a
	/// Rule should be registered with the Analyzer engine to be
	/// executed on each BracketedParameterListSyntax node that is
	/// encountered while walking the tree of a C# document
	/// </summary>
	public interface IVisitBracketedParameterListRule : IRule {
		/// <summary>
		/// Appears only on indexer declarations such as this[int i]; ordinary methods use
		/// ParameterListSyntax instead.
		/// </summary>
		void VisitBracketedParameterList(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				BracketedParameterListSyntax node,
				AnalysisResults results);
	}
}
