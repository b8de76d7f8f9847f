/*
 * Scans C# string literals for HTML-like tags and reports a closing tag that does not match the
 * innermost open tag needing an explicit close. ApplyRuleV3050 walks the lowercased literal text,
 * uses the Tags table through FindTagHTML to recognise tag names, and keeps open tags on a stack.
 * The IndexOfQuotes extension helps step over quoted href values in anchor tags. At most one error
 * is reported per literal, and the scan stops at the first unknown or unterminated tag.
 */
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	/// <summary>
	/// Searches for unbalanced tags within nearby literal string expressions
	/// </summary>
	public class V3050CSharpRule : ISingleErrorCodeRule, IVisitLiteralExpressionRule
	{
		public const string errorCode = "V3050";
		// Arbitrary min length for the constant
		public const int MinLiteralLength = 7;
		// 5k max literal length, will skip detection for extraordinaly long ones
		public const int MaxLiteralLength = 5000;

		private uint defaultLevel = 2;

		/// <summary>
		/// Maps a lowercase tag name to whether it needs a closing tag; tags mapped to false, such
		/// as li or p, are dropped silently when a later closing tag pops them.
		/// </summary>
		private readonly Dictionary<string, bool> Tags = new Dictionary<string, bool>
		{
			{"!--", false},
			{"!doctype", false},
			{"a", true},
			{"abbr", true},
			{"acronym", true},
			{"address", true},
			{"applet", true},
			{"area", false},
			{"article", true},
			{"aside", true},
			{"audio", true},
			{"b", true},
			{"base", false},
			{"basefont", false},
			{"bdi", true},
			{"bdo", true},
			{"bgsound", false},
			{"blockquot", true},
			{"big", true},
			{"body", false},
			{"blink", true},
			{"br", false},
			{"button", true},
			{"canvas", true},
			{"caption", true},
			{"center", true},
			{"cite", true},
			{"code", true},
			{"col", false},
			{"colgroup", false},
			{"command", false},
			{"comment", true},
			{"data", true},
			{"datalist", true},
			{"dd", false},
			{"del", true},
			{"details", true},
			{"dfn", true},
			{"dialog", true},
			{"dir", true},
			{"div", true},
			{"dl", true},
			{"dt", false},
			{"em", true},
			{"embed", false},
			{"fieldset", true},
			{"figcaption", true},
			{"figure", true},
			{"font", true},
			{"footer", true},
			{"form", true},
			{"frame", false},
			{"frameset", true},
			{"h1", true},
			{"h2", true},
			{"h3", true},
			{"h4", true},
			{"h5", true},
			{"h6", true},
			{"head", false},
			{"header", true},
			{"hgroup", true},
			{"hr", false},
			{"html", false},
			{"i", true},
			{"iframe", true},
			{"img", false},
			{"input", false},
			{"ins", true},
			{"isindex", false},
			{"kbd", true},
			{"keygen", false},
			{"label", true},
			{"legend", true},
			{"li", false},
			{"link", false},
			{"listing", true},
			{"main", true},
			{"map", true},
			{"marquee", true},
			{"mark", true},
			{"menu", true},
			{"meta", false},
			{"meter", true},
			{"multicol", true},
			{"nav", true},
			{"nobr", true},
			{"noembed", true},
			{"noindex", true},
			{"noframes", true},
			{"noscript", true},
			{"object", true},
			{"ol", true},
			{"optgroup", true},
			{"option", false},
			{"output", true},
			{"p", false},
			{"param", false},
			{"plaintext", false},
			{"pre", true},
			{"progress", true},
			{"q", true},
			{"rp", false},
			{"rt", true},
			{"ruby", true},
			{"s", true},
			{"samp", true},
			{"script", true},
			{"section", true},
			{"select", true},
			{"small", true},
			{"source", false},
			{"spacer", false},
			{"span", true},
			{"strike", true},
			{"strong", true},
			{"style", true},
			{"sub", true},
			{"summary", true},
			{"sup", true},
			{"table", true},
			{"tbody", false},
			{"td", false},
			{"textarea", true},
			{"tfoot", false},
			{"th", false},
			{"thead", false},
			{"time", true},
			{"title", true},
			{"tr", false},
			{"track", false},
			{"tt", true},
			{"u", true},
			{"ul", true},
			{"var", true},
			{"video", true},
			{"wbr", false},
			{"xmp", true},
		};

		public AnalyzerType AnalyzerType { get { return AnalyzerType.General; } }
		public string ErrorCode { get { return errorCode; } }
		public uint Level { get { return defaultLevel; } }
		public uint CWEId { get { return 0; } }

		#region Rule
		public void VisitLiteralExpression(SemanticModelAdapter model, VisitInfo visitInfo, LiteralExpressionSyntax node, AnalysisResults results)
		{
			if(!node.IsKind(SyntaxKind.StringLiteralExpression))
				return;
			ApplyRuleV3050(model, node, results);
		}
		#endregion Rule

		private void ApplyRuleV3050(SemanticModelAdapter model, LiteralExpressionSyntax node, AnalysisResults results)
		{
			// The node text includes the literal's quotes and any prefix, so the length limits
			// count them; e.g. "<b></b>" is 9 characters. Lowercasing lets names match the
			// lowercase keys in Tags.
			string fullText = node.ToString().ToLower();
			if(string.IsNullOrEmpty(fullText) || fullText.Length < MinLiteralLength || fullText.Length > MaxLiteralLength || !fullText.Contains("<") || !fullText.Contains(">"))
				return;
			Stack<Tuple<string, bool>> tagsStack = new Stack<Tuple<string, bool>>();
			for (int i = 0; i < fullText.Length; i++)
			{
				i = fullText.IndexOf('<', i);
				if (i < 0)
					break;
				bool startTag = true;
				// A '<' as the last character cannot start a tag, so scanning ends. For a closing
				// tag i moves past '/', so the name starts at i + 1 in both cases.
				if (i + 1 < fullText.Length)
				{
					if (fullText[i + 1] == '/')
					{
						startTag = false;
						++i;
					}
				}
				else
				{
					return;
				}
				// The name runs up to the first '>' or space; if neither follows, there is no '>'
				// either, so the IndexOf check below ends the scan.
				int keyTagIndex = i + 1, keyTagNameEndIndex = keyTagIndex;
				for (int j = keyTagIndex, n = fullText.Length; j < n; j++)
				{
					char ch = fullText[j];
					if (ch == '>' || ch == ' ')
					{
						keyTagNameEndIndex = j;
						break;
					}
				}
				string keyTag = fullText.Substring(keyTagIndex, keyTagNameEndIndex - keyTagIndex);
				int tagEndIndex = fullText.IndexOf('>', keyTagIndex);
				if (tagEndIndex < 1)
					return;
				// In an anchor with href, the quoted value may contain '>', so the tag end is
				// searched again from the quote position returned by IndexOfQuotes, and i is set
				// so the loop's increment resumes at that '>'. With no quote the tag counts as
				// unterminated.
				if (keyTag == "a" && fullText.Substring(keyTagIndex, tagEndIndex - keyTagIndex).Contains(" href"))
				{
					int idx = fullText.IndexOfQuotes(keyTagIndex);
					if(idx >= 0)
					{
						idx = fullText.IndexOfQuotes(idx);
						if (idx >= 0)
						{
							tagEndIndex = fullText.IndexOf('>', idx);
							i = tagEndIndex - 1;
						}
						else
						{
							tagEndIndex = -1;
						}
					}
					else
					{
						tagEndIndex = -1;
					}
				}

				if (tagEndIndex < 1)
					return;
				// A '/' before '>' marks a self-closing tag such as <br/>, which is neither pushed
				// nor matched.
				if (fullText[tagEndIndex - 1] != '/')
				{
					Tuple<string, bool> htmlTag = FindTagHTML(keyTag);
					// An unknown name, for example from '<' used as less-than, ends the scan of
					// the whole literal with no report.
					if (htmlTag == null)
						return;
					if (startTag)
					{
						tagsStack.Push(htmlTag);
					}
					else
					{
						// Pops until a tag with the same name. For <div><b>x</div>, b is popped
						// first and, since b needs a closing tag, the error names div and b; for
						// <ul><li>x</ul>, li is discarded and ul matches. A closing tag with no
						// matching open tag empties the stack without a report.
						while(tagsStack.Count > 0)
						{
							Tuple<string, bool> headTag = tagsStack.Pop();
							if (htmlTag.Item1 == headTag.Item1)
								break;
							if (headTag.Item2)
							{
								// When V3025CSharpRule.GetFormatIndexes finds format placeholders
								// in the text, defaultLevel is adjusted for this report and
								// restored right after, so Level gives the adjusted value only
								// while AppendError runs.
								List<int> indexesOfFormatString = V3025CSharpRule.GetFormatIndexes(fullText);
								if (indexesOfFormatString.Count > 0)
								{
									SyntaxNodeUtils.DecreaseWarningLevel(ref defaultLevel);
								}
								results.AppendError(this, new[] { node.GetEndingLineNumber() },
									string.Format(AnalyzerResources.V3050Message,
										htmlTag.Item1, headTag.Item1));
								if (indexesOfFormatString.Count > 0)
								{
									SyntaxNodeUtils.IncreaseWarningLevel(ref defaultLevel);
								}
								return;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns the name paired with its closing-tag flag, or null for a name not in Tags.
		/// </summary>
		private Tuple<string, bool> FindTagHTML(string tagKey)
		{
			if (!Tags.ContainsKey(tagKey))
				return null;
			return new Tuple<string, bool>(tagKey, Tags[tagKey]);
		}
	}

	public static class CustomString
	{
		/// <summary>
		/// Returns the index of the earliest double or single quote at or after startIndex, or -1
		/// when neither occurs.
		/// </summary>
		public static int IndexOfQuotes(this string src, int startIndex)
		{
			int doubleQuoteIdx = src.IndexOf('"', startIndex);
			if(doubleQuoteIdx < 0)
				return src.IndexOf('\'', startIndex);
			int singleQuoteIdx = src.IndexOf('\'', startIndex);
			if (singleQuoteIdx < 0)
				return doubleQuoteIdx;
			return Math.Min(doubleQuoteIdx, singleQuoteIdx);
		}
	}
}
