/*
 * Contract for rules that handle binary patterns, the and/or combinators of C# pattern matching.
 * An implementing rule receives the semantic model adapter, the visit context, the pattern node
 * and the analysis results object for each such pattern.
 */
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using static BelraVex.ObmeRix.Analyzer.Core.EVBENORRulesConfig;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    public interface IVisitBinaryPatternRule : IRule
    {
        void VisitBinaryPattern(SemanticModelAdapter model, VisitInfo visitInfo, BinaryPatternSyntax node, AnalysisResults results);
    }
}
