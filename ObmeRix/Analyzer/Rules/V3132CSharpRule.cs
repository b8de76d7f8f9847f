/*
 * Reports a string literal whose decoded value holds a NUL character followed by 'x' and two hex
 * digits. It puts those two digits in the message and reports at most once per literal.
 */
using Microsoft.CodeAnalysis;
using System.Globalization;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using SyntaxKind = Microsoft.CodeAnalysis.CSharp.SyntaxKind;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules {
	public class V3132CSharpRule : ISingleErrorCodeRule, IVisitLiteralExpressionRule {
		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public string ErrorCode => "V3132";
		public uint Level => 2;
		public uint CWEId => 665;

		public void VisitLiteralExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			LiteralExpressionSyntax node,
			AnalysisResults results) {
			// Only string literals are scanned; any other literal kind returns at once.
			if (!node.IsKind(SyntaxKind.StringLiteralExpression)) { return; }

			// ValueText is the decoded value, so the C# source "\0x41" becomes a NUL character
			// followed by the characters x41. Lowercasing lets an upper-case X and digits A to F
			// match as well.
			var text = node.Token.ValueText.ToLowerInvariant();
			// The bound Length - 3 keeps i + 3 inside the string, so the two-character substring
			// always fits. Values shorter than four characters are never scanned.
			for (var i = 0; i < text.Length - 3; ++i) {
				if (text[i].Equals('\0') && text[i + 1].Equals('x')) {
					var hex = text.Substring(i + 2, 2);

					if (int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _)) {
						var message = string.Format(AnalyzerResources.V3132Message, hex);
						results.AppendError(this, node, message);
						// Returning after the first match keeps this to one error per literal,
						// even if the pattern repeats.
						return;
					}
				}
			}
		}
	}
}
