/*
 * Rule contract for XML processing instruction nodes in C# documentation comments; its method gets
 * the semantic model adapter, visit info, the node and the results to report into.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    public interface IVisitXmlProcessingInstructionRule : IRule
    {
        void VisitXmlProcessingInstruction(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            XmlProcessingInstructionSyntax node,
            AnalysisResults results);
    }
}
