/*
 * Warns when an else without braces is followed, on a later line, by a statement that starts in
 * the same column as its if instead of being indented under the else. VisitIfStatement tests
 * layout in stages: line distance, then leading tab counts, then start columns. Comments between
 * the else and the statement can suppress the warning or lower its level. Preprocessor directives
 * cancel it.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using SyntaxKind = Microsoft.CodeAnalysis.CSharp.SyntaxKind;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules {
	public class V3067CSharpRule : ISingleErrorCodeRule, IVisitIfStatementRule {
		public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;

		public string ErrorCode { get; } = "V3067";

		public uint Level { get; } = 1;

		/// <summary>
		/// Used instead of Level when the comments before the statement look like prose rather than
		/// code.
		/// </summary>
		private uint lowLevel = 3;

		public uint CWEId => 691;

		public void VisitIfStatement(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			IfStatementSyntax node,
			AnalysisResults results
		) {
			// Braced else blocks and else-if chains are not checked.
			if (node.Else == null
				|| node.Else.Statement == null
				|| node.Else.Statement is BlockSyntax
				|| node.Else.Statement is IfStatementSyntax) {
				return;
			}

			if (node.Else.ElseKeyword.GetLineNumber() == node.Else.Statement.GetLineNumber() ||
				node.Else.ElseKeyword.GetLineNumber() == node.Else.Statement.GetLineNumber() - 1) {
				return;
			}

			int elseTabs, statementTabs, indent;

			// When both tab counts can be read and differ, the indentation is taken as deliberate
			// and nothing is reported.
			if (node.TryGetTabsAndWSCount(out elseTabs, out indent)
				&& node.Else.Statement.TryGetTabsAndWSCount(out statementTabs, out indent)) {
				if (elseTabs != statementTabs) {
					return;
				}
			}

			var ifStatementElsePos = node.GetLocation().SourceTree.GetLineSpan(node.Span).Span.Start.Character;
			var statementElsePos = node.Else.Statement.GetLocation().SourceTree.GetLineSpan(node.Else.Statement.Span)
				.Span.Start.Character;

			// Columns are zero-based character offsets of the if keyword and of the else
			// statement.
			if (ifStatementElsePos == statementElsePos) {
				int count = 0;
				var buffer = new StringBuilder();

				foreach (var trivia in node.Else.Statement.DescendantTrivia().ToList()) {
					// Single-line comments above the statement's line and multi-line comments add
					// the lines they span to count and their text to buffer.
					if ((trivia.GetLineNumber() < node.Else.Statement.GetLineNumber()) &&
						trivia.IsKind(SyntaxKind.SingleLineCommentTrivia) || trivia.IsKind(SyntaxKind.MultiLineCommentTrivia)) {
						var triviaLineSpan = trivia.SyntaxTree.GetLineSpan(trivia.Span).Span;
						count += triviaLineSpan.End.Line - triviaLineSpan.Start.Line + 1;
						buffer.AppendLine(trivia.ToString());
						continue;
					}

					// Conditional-compilation directives among the trivia end the check with no
					// report.
					if (trivia.IsKind(SyntaxKind.EndIfDirectiveTrivia) ||
						trivia.IsKind(SyntaxKind.IfDirectiveTrivia) ||
						trivia.IsKind(SyntaxKind.ElifDirectiveTrivia) ||
						trivia.IsKind(SyntaxKind.ElseDirectiveTrivia)) {
						return;
					}
				}

				var level = Level;
				if (count > 0) {
					var bufferStr = buffer.ToString();
					// A semicolon, parenthesis, brace or equals sign in the comments is taken as
					// commented-out code.
					var haveStatements = bufferStr.Contains(';') || bufferStr.Contains('(') || bufferStr.Contains('{') ||
					                     bufferStr.Contains('=');

					// One prose comment line is accepted; several prose lines lower the warning to
					// lowLevel, while code-like comments keep Level.
					if (count == 1 && !haveStatements) {
						return;
					}

					if (!haveStatements) {
						level = lowLevel;
					}
				}

				// The warning is attached to both the statement line and the else line.
				results.AppendError(this,
					new List<int>() {
						node.Else.Statement.GetLineNumber(),
						node.Else.ElseKeyword.GetLineNumber()
					}, AnalyzerResources.V3067Message, level: level);
			}
		}
	}
}
