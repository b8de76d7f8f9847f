/*
 * Rule contract for XML text attribute nodes in documentation comments; its method gets the
 * semantic model adapter, visit info, the node and results.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    public interface IVisitXmlTextAttributeRule : IRule
    {
        void VisitXmlTextAttribute(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            XmlTextAttributeSyntax node,
            AnalysisResults results);
    }
}
