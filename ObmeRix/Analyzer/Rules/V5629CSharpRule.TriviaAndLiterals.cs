/*
 * Finds characters listed as keys in _dangerousSymbols in comments, preprocessor directives,
 * string literals and interpolated string text, and raises one warning for each piece of text that
 * holds any of them. Each of the three Process methods filters its input by kind and hands the
 * text and its location to AppendErrorIfDangerous. That method maps the characters it finds to
 * their names and reports them at the text's first line.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public partial class V5629CSharpRule
	{
		/// <summary>
		/// Comments (line, block and documentation comments) that hold a dangerous symbol.
		/// </summary>
		private void ProcessSyntaxTrivias(IEnumerable<SyntaxTrivia> trivias, AnalysisResults results)
		{
			foreach (var trivia in trivias)
			{
				if (trivia.IsKind(SyntaxKind.SingleLineCommentTrivia)
					|| trivia.IsKind(SyntaxKind.MultiLineCommentTrivia)
					|| trivia.IsKind(SyntaxKind.SingleLineDocumentationCommentTrivia)
					|| trivia.IsKind(SyntaxKind.MultiLineDocumentationCommentTrivia))
				{
					AppendErrorIfDangerous(trivia.ToFullString(), trivia.GetLocation(), results);
				}
			}
		}

		/// <summary>
		/// Preprocessor directives (#if, #region, #pragma, …) that hold a dangerous symbol.
		/// </summary>
		private void ProcessDirectiveTrivias(IEnumerable<SyntaxTrivia> trivias, AnalysisResults results)
		{
			foreach (var trivia in trivias.Where(trivia => trivia.IsDirective))
				AppendErrorIfDangerous(trivia.ToFullString(), trivia.GetLocation(), results);
		}

		/// <summary>
		/// String literals and the text parts of interpolated strings that hold a dangerous symbol.
		/// </summary>
		private void ProcessStringLiteralExpression(IEnumerable<SyntaxNode> nodes, AnalysisResults results)
		{
			foreach (var node in nodes)
			{
				// For an interpolated string, only its text parts are checked, and each part is
				// reported on its own, so one string can raise several warnings.
				if (node.IsKind(SyntaxKind.StringLiteralExpression) || node is InterpolatedStringTextSyntax)
					AppendErrorIfDangerous(node.ToString(), node.GetLocation(), results);
			}
		}

		private void AppendErrorIfDangerous(string text, Location location, AnalysisResults results)
		{
			// Each symbol is named once, even when it appears several times in the text.
			var found = text.Where(_dangerousSymbols.ContainsKey).Distinct().Select(symbol => _dangerousSymbols[symbol]).ToList();
			if (found.Count == 0)
				return;

			// Roslyn line numbers are zero-based, so 1 is added; text spanning several lines is
			// reported at its first line only.
			var line = location.GetLineSpan().StartLinePosition.Line + 1;
			var names = string.Join(", ", found);
			results.AppendError(this, new[] { line },
				AnalyzerResources.V5629Message,
				string.Format(AnalyzerResources.V5629MessageVerbose, names),
				verboseMessageTemplate: AnalyzerResources.V5629MessageVerbose);
		}
	}
}
