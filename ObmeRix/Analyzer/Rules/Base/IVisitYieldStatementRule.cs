/*
 * Rule contract for yield return and yield break statements; its method gets the semantic model
 * adapter, visit info, the statement and results.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    public interface IVisitYieldStatementRule : IRule
    {
        void VisitYieldStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            YieldStatementSyntax node, 
            AnalysisResults results);
    }
}
