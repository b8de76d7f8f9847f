/*
 * Reports an else clause that starts left of its own if and in the same column as another if held
 * on a list, where the layout makes the else look as if it belongs to that other if. Each visited
 * if is added to the list, and an after-visit handler removes it again.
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
    public class V3033CSharpRule : ISingleErrorCodeRule, IVisitIfStatementRule
    {
        public const string errorCode = "V3033";

        private const uint defaultLevel = 1;

        private List<IfStatementSyntax> ifStatements = new List<IfStatementSyntax>();

        public AnalyzerType AnalyzerType
        {
            get { return AnalyzerType.General; }
        }

        public string ErrorCode
        {
            get { return errorCode; }
        }

        public uint Level
        {
            get { return defaultLevel; }
        }

        public uint CWEId => 670;

        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += V3033CSharpRule_AfterBlockVisit;

            // Snapshot taken before the current node is added, so the loops below never compare it
            // with itself.
            var statements = ifStatements.ToList();

            ifStatements.Add(node);

            var Else = node.Else;

            if (Else == null)
            {
                return;
            }

            var span = node.GetLocation().GetLineSpan();
            var elseSpan = Else.GetLocation().GetLineSpan();

            // Goes on only when the else starts left of its own if: an if at column 4 with its
            // else at column 0 proceeds.
            if (!span.IsValid || !elseSpan.IsValid ||
                 span.StartLinePosition.Character <= elseSpan.StartLinePosition.Character)
            {
                return;
            }

            // Lets an else-if chain through: in if (a) {} else if (b) {} else {}, the last else
            // shares column 0 with the outer if's else on an earlier line, so nothing is reported.
            foreach (var s in statements)
            {
                if (s.Else != null)
                {
                    var sElseSpan = s.Else.GetLocation().GetLineSpan();

                    if (sElseSpan.IsValid &&
                        sElseSpan.StartLinePosition.Line < elseSpan.StartLinePosition.Line &&
                        sElseSpan.StartLinePosition.Character == elseSpan.StartLinePosition.Character)
                    {
                        return;
                    }
                }
            }

            // Ifs whose else starts on an earlier line are skipped, and the first remaining if
            // that starts in the else's column yields one error. Example: an outer if at column 0
            // with no else, an inner if at column 4, and an else at column 0 is reported.
            foreach (var s in statements)
            {
                if (s.Else != null)
                {
                    var sElseSpan = s.Else.GetLocation().GetLineSpan();

                    if (sElseSpan.IsValid &&
                        sElseSpan.StartLinePosition.Line < elseSpan.StartLinePosition.Line)
                    {
                        continue;
                    }
                }

                var sSpan = s.GetLocation().GetLineSpan();

                if (sSpan.IsValid &&
                        sSpan.StartLinePosition.Character == elseSpan.StartLinePosition.Character)
                {
                    results.AppendError(this, Else, AnalyzerResources.V3033Message);
                    break;
                }
            }
        }

        void V3033CSharpRule_AfterBlockVisit(object sender, AfterBlockVisitEventArgs e)
        {
            VisitInfo info = (VisitInfo) sender;

            // Each visit adds one subscription, and each call of this handler removes one.
            info.AfterNodeVisit -= V3033CSharpRule_AfterBlockVisit;

            IfStatementSyntax node = (IfStatementSyntax) e.Node;

            ifStatements.Remove(node);
        }
    }
}
