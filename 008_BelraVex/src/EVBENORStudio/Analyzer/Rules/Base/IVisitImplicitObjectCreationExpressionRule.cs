using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.EVBENORStudio.Analyzer.Core;
using BelraVex.EVBENORStudio.Analyzer.Core.Walkers;

namespace BelraVex.EVBENORStudio.Analyzer.Rules.Base
{
	/// <summary>
	/// Implemented by rules that inspect target-typed new expressions, where the type comes from
	/// context.
	/// </summary>
	public interface IVisitImplicitObjectCreationExpressionRule : IRule
	{
		void VisitImplicitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ImplicitObjectCreationExpressionSyntax node, AnalysisResults results);
	}
}
