/*
 * Reports catch and finally clauses whose blocks contain nothing but empty statements, appending
 * each error under both the general and the OWASP rule alias. Each visitor returns early when the
 * block holds a real statement or the clause lies in code marked as a unit test. The finally
 * visitor also skips a block whose closing brace has an #if directive in its leading trivia, where
 * the body may depend on conditional compilation.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3163CSharpRule: IAliasedRule, IVisitCatchClauseRule, IVisitFinallyClauseRule
	{
		public IEnumerable<RuleAlias> RuleAliases { get; } = new[]
		{
			new RuleAlias("V3163", AnalyzerType.General, 3, 1069),

			new RuleAlias("V5606", AnalyzerType.OWASP, 3, 1069,
				AnalysisResults.GetOWASPId(7, 4, 2))
	   };
		
		public void VisitCatchClause(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			CatchClauseSyntax node,
			AnalysisResults results)
		{
			// Stray semicolons do not count as content, so catch { ; } is still reported.
			if (node.Block.Statements.WhereOrEmpty(x => x is not EmptyStatementSyntax).Any())
				return;

			if (node.IsInsideUnitTestMarked(model))
				return;

			results.AppendError(
				RuleAliases,
				node,
				AnalyzerResources.V3163MessageCatch);
		}

		public void VisitFinallyClause(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			FinallyClauseSyntax node,
			AnalysisResults results)
		{
			if (node.Block.Statements.WhereOrEmpty(x => x is not EmptyStatementSyntax).Any())
				return;

			if (node.Block.CloseBraceToken.LeadingTrivia.Any(x => x.IsKind(SyntaxKind.IfDirectiveTrivia)))
				return;

			if (node.IsInsideUnitTestMarked(model))
				return;

			results.AppendError(
				RuleAliases,
				node,
				AnalyzerResources.V3163MessageFinally);
		}
	}
}
