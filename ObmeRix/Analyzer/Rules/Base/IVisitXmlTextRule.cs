/*
 * Rule contract for XML text nodes in documentation comments; its method gets the semantic model
 * adapter, visit info, the node and results.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    public interface IVisitXmlTextRule : IRule
    {
        void VisitXmlText(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            XmlTextSyntax node,
            AnalysisResults results);
    }
}
