/*
 * Rule contract for record declarations; each call carries the semantic model adapter, visit
 * context, the record node and the results collection.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
	public interface IVisitRecordDeclarationRule : IRule
	{
		void VisitRecordDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, RecordDeclarationSyntax node, AnalysisResults results);
	}
}
