using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.EVBENORStudio.Analyzer.Core;
using BelraVex.EVBENORStudio.Analyzer.Core.Walkers;

namespace BelraVex.EVBENORStudio.Analyzer.Rules.Base
{
    /// <summary>
    /// Rules implementing this receive each YieldStatementSyntax node, with the semantic model
    /// adapter, visit info and results.
    /// </summary>
    public interface IVisitYieldStatementRule : IRule
    {
        void VisitYieldStatement(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            YieldStatementSyntax node, 
            AnalysisResults results);
    }
}
