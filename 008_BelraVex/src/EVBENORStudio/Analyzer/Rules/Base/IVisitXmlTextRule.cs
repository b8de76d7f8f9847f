using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.EVBENORStudio.Analyzer.Core;
using BelraVex.EVBENORStudio.Analyzer.Core.Walkers;

namespace BelraVex.EVBENORStudio.Analyzer.Rules.Base
{
    /// <summary>
    /// Rules implementing this receive each XmlTextSyntax node, with the semantic model adapter,
    /// visit info and results.
    /// </summary>
    public interface IVisitXmlTextRule : IRule
    {
        void VisitXmlText(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            XmlTextSyntax node,
            AnalysisResults results);
    }
}
