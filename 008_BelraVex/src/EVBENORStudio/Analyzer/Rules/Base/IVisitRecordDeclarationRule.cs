using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.EVBENORStudio.Analyzer.Core;
using BelraVex.EVBENORStudio.Analyzer.Core.Walkers;

namespace BelraVex.EVBENORStudio.Analyzer.Rules.Base
{
	/// <summary>
	/// Implemented by rules that inspect record declarations; called once per such node.
	/// </summary>
	public interface IVisitRecordDeclarationRule : IRule
	{
		void VisitRecordDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, RecordDeclarationSyntax node, AnalysisResults results);
	}
}
