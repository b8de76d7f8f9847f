/*
 * Reports one issue when a comment at the top of a C# compilation unit mentions a GPL license
 * marker. It gathers comment trivia from before the first using directive, or else before the
 * first member, or else from the whole unit when it has neither. It then tries each marker in turn
 * and reports the one-based line of the first match.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.IO;
using System.Linq;


namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3144CSharpRule : ISingleErrorCodeRule, IVisitCompilationUnitRule
    {
        public string ErrorCode => "V3144";
        public uint Level => 1;
        public uint CWEId => 0;
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public void VisitCompilationUnit(SemanticModelAdapter model, VisitInfo visitInfo, CompilationUnitSyntax node, AnalysisResults results)
        {
            // With no usings and no members, for example a file holding only comments, every
            // trivia in the unit is scanned.
            var firstToken = node.
                Usings.Any()
                ? node.Usings.First().GetLeadingTrivia().AsEnumerable()
                :node.Members.Any() 
                    ? node.Members.First().GetLeadingTrivia().AsEnumerable()
                    : node.DescendantTrivia();

            var trivias = firstToken
                .Where(x => x.Kind() == SyntaxKind.SingleLineCommentTrivia || x.Kind() == SyntaxKind.MultiLineCommentTrivia);

            if (!trivias.Any())
                return;

            // Markers are tried in array order, so when different comments hold different markers,
            // the earlier marker in the array decides which comment is reported.
            foreach(var lisenceMarker in LisenceMarkers)
            {
                var marker = trivias.FirstOrDefault(x => x.ToFullString().Contains(lisenceMarker));
                if (marker != default(SyntaxTrivia))
                {
                    // The one-character span starts at the marker's offset inside the comment
                    // text, so the reported line is the marker's line even in a multi-line
                    // comment.
                    var span = new TextSpan(marker.Span.Start + marker.ToFullString().IndexOf(lisenceMarker), 1);
                    // Roslyn line positions are zero-based; adding one gives the line number shown
                    // to users.
                    var line = Location.Create(node.SyntaxTree, span).GetLineSpan().StartLinePosition.Line + 1;
                    results.AppendError(this, new[] { line }, AnalyzerResources.V3144Message);
                    // Returning here limits the rule to a single error per file.
                    return;
                }
            }
        }

        private string[] LisenceMarkers= new string[] { "GPL", "General Public License", "http://www.gnu.org/licenses/" };
    }
}
