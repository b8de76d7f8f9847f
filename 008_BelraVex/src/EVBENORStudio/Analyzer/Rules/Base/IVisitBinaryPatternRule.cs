using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using BelraVex.EVBENORStudio.Analyzer.Configuration;
using BelraVex.EVBENORStudio.Analyzer.Core;
using BelraVex.EVBENORStudio.Analyzer.Core.Annotations;
using BelraVex.EVBENORStudio.Analyzer.Core.EVBENORRulesConfig;
using BelraVex.EVBENORStudio.Analyzer.Core.Utils;
using BelraVex.EVBENORStudio.Analyzer.Core.Walkers;
using BelraVex.EVBENORStudio.Analyzer.Rules;
using BelraVex.EVBENORStudio.Analyzer.Rules.CSharp.V3022;
using BelraVex.EVBENORStudio.Core.VirtualValues;

namespace BelraVex.EVBENORStudio.Analyzer.Rules.Base
{
    /// <summary>
    /// Implemented by rules that check binary patterns such as a and b or a or b.
    /// </summary>
    public interface IVisitBinaryPatternRule : IRule
    {
        void VisitBinaryPattern(SemanticModelAdapter model, VisitInfo visitInfo, BinaryPatternSyntax node, AnalysisResults results);
    }
}
