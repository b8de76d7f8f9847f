/*
 * Searches one file line by line and records matching lines as FindResult values.
 * FindTablessTextInFile reads the file and passes each non-blank line to FindTablessText. In
 * CppDefinition mode it also gathers all earlier lines in readBuffer, so a match at the start of a
 * line can be judged by the text before it. Matches are collected locally and added to the shared
 * results in one batch. IndexOfWholeWord and IsWordBoundary decide word edges, and IsCppDefinition
 * checks whether the last word before a match is a definition keyword.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace BelraVex.ObmeRix.Standalone
{
	public static class CodeSearchUtils
	{
		/// <summary>
		/// This methods search text in a specific file.
		/// </summary>
		public static void FindTablessTextInFile(string TablessTextToFind, string TextToFind, string name, SynchronizedBindingList<FindResult> results,
			StringComparison flags, SearchMode searchMode, ref bool Result, BackgroundWorker bgw = null)
		{
			// Zero-based, and blank lines are counted too, so numbers match the file.
			int lineNumber = 0;

			try
			{
				List<FindResult> MatchesInFile = new List<FindResult>();

				using (StreamReader sr = new StreamReader(name))
				{
					StringBuilder readBuffer = new StringBuilder();
					while (!sr.EndOfStream)
					{
						if (bgw != null)
						{
							if (bgw.CancellationPending)
							{
								// Returning here skips the batch add, so a cancelled file
								// contributes no results.
								return;
							}
						}
						string line = sr.ReadLine();
						if (!string.IsNullOrWhiteSpace(line))
						{
							// Result is only ever set to true, never reset, so it reports a match
							// in any file searched with the same flag.
							FindTablessText(TablessTextToFind, TextToFind, name, ref MatchesInFile, flags, searchMode, line, lineNumber, ref Result, readBuffer);
						}
						
						if (searchMode == SearchMode.CppDefinition)
						{
							// Appended after the check, so the buffer holds only the lines before
							// the current one.
							readBuffer.AppendLine(line);
						}
						
						lineNumber++;
					}
				}
				if (MatchesInFile.Count > 0)
				{
					// Events are turned off during the adds and replaced by one ResetBindings.
					results.RaiseListChangedEvents = false;
					foreach (FindResult res in MatchesInFile)
					{
						results.Add(res);
					}
					results.RaiseListChangedEvents = true;
					results.ResetBindings();
				}
			}
			catch (System.Threading.ThreadAbortException)
			{
			}
		}

		public static void FindTablessText(string TablessTextToFind, string TextToFind, string name, ref List<FindResult> MatchesInFile,
			StringComparison flags, SearchMode searchMode, string OrigLine, int lineNumber, ref bool Result, StringBuilder readBuffer)
		{
			string processedLine = FoldWhitespacesIntoSpaces(OrigLine);

			// Substring mode uses a plain IndexOf; the other modes need whole-word edges.
			int matchIndex = searchMode == SearchMode.Substring ?
				processedLine.IndexOf(TablessTextToFind, flags) :
				CodeSearchUtils.IndexOfWholeWord(processedLine, TablessTextToFind, flags, searchMode);

			if (matchIndex != -1)
			{
				if (searchMode == SearchMode.CppDefinition)
				{
					// Accepted when the last word before the match on this line is a keyword, e.g.
					// "class  Foo" folds to "class Foo", with "class " before the match. When
					// nothing precedes the match, the last word of earlier lines is checked
					// instead, as for "struct" followed by "Foo" on the next line.
					StringBuilder lineBefore = new StringBuilder(processedLine.Substring(0, matchIndex));
					if (!IsCppDefinition(lineBefore))
					{
						if (!string.IsNullOrEmpty(lineBefore.ToString()) || !IsCppDefinition(readBuffer))
						{
							// A rejected candidate leaves Result as earlier lines set it.
							return;
						}
					}
				}

				// The column comes from the original line because folding shifts positions. If
				// TextToFind is not found there, as when it holds a single space but the line has
				// a tab, the whole line from 0 to its length is recorded.
				int col = searchMode == SearchMode.Substring ?
					OrigLine.IndexOf(TextToFind, flags) :
					CodeSearchUtils.IndexOfWholeWord(OrigLine, TextToFind, flags, searchMode);

				if (col != -1)
				{
					MatchesInFile.Add(new FindResult(name, OrigLine.Trim(), lineNumber, col, col + TextToFind.Length, TextToFind));
				}
				else
				{
					MatchesInFile.Add(new FindResult(name, OrigLine.Trim(), lineNumber, 0, OrigLine.Length, TextToFind));
				}
				Result = true;
			}
		}

		static readonly List<char> BoundaryChars = new List<char> { '_', '$' };
		static readonly List<string> CppDefinitionKeywords = new List<string> { "class", "struct", "union", "define", "#define" };

		/// <summary>
		/// Reverses the builder in place by swapping characters from both ends toward the middle.
		/// </summary>
		public static void Reverse(this StringBuilder text)
		{
			if (text.Length > 1)
			{
				for (int i = 0, mid = text.Length / 2; i < mid; i++)
				{
					int swapIndex = text.Length - (i + 1);
					char left = text[i];
					char right = text[swapIndex];
					text[i] = right;
					text[swapIndex] = left;
				}
			}
		}
		/// <summary>
		/// Each run of spaces and tabs becomes one space, e.g. "a \t\tb" becomes "a b"; other
		/// whitespace is kept.
		/// </summary>
		public static string FoldWhitespacesIntoSpaces(string Line)
		{
			StringBuilder foldedLine = new StringBuilder(Line.Length);
			bool isPreviousCharWhitespace = false;
			foreach (char c in Line)
			{
				switch (c)
				{
					case ' ':
					case '\t':
						if (!isPreviousCharWhitespace)
						{
							isPreviousCharWhitespace = true;
							foldedLine.Append(' ');
						}
						break;
					default:
						isPreviousCharWhitespace = false;
						foldedLine.Append(c);
						break;
				}
			}

			return foldedLine.ToString();
		}
		/// <summary>
		/// Returns the first occurrence with word edges on both sides; the ends of the string count
		/// as edges. A rejected hit restarts one character later. For "foo_bar foo" and "foo",
		/// WholeWord returns 0, but other modes treat '_' as part of the word and return 8.
		/// </summary>
		public static int IndexOfWholeWord(string target, string value, StringComparison flags, SearchMode searchMode)
		{
			int startIndex = 0;
			while (startIndex < target.Length && (startIndex = target.IndexOf(value, startIndex, flags)) != -1)
			{
				bool isWordBoundaryStarting = true;
				if (startIndex > 0)
					isWordBoundaryStarting = IsWordBoundary(searchMode, target[startIndex - 1], BoundaryChars);

				bool isWordBoundaryEnding = true;
				if (startIndex + value.Length < target.Length)
					isWordBoundaryEnding = IsWordBoundary(searchMode, target[startIndex + value.Length], BoundaryChars);

				if (isWordBoundaryStarting && isWordBoundaryEnding)
					return startIndex;

				startIndex++;
			}
			return -1;
		}
		private static bool IsWordBoundary(SearchMode searchMode, char targetPosition, ICollection<char> boundaryChars)
		{
			return searchMode == SearchMode.WholeWord ?
				!char.IsLetterOrDigit(targetPosition) :
				!char.IsLetterOrDigit(targetPosition) && !boundaryChars.Contains(targetPosition);
		}
		/// <summary>
		/// Skips trailing whitespace, collects the last word backward, reverses it and compares it
		/// case-sensitively against the keywords; an empty buffer yields "" and false.
		/// </summary>
		private static bool IsCppDefinition(StringBuilder buffer)
		{
			StringBuilder searchWord = new StringBuilder();

			int index = buffer.Length - 1;
			while (index >= 0 && char.IsWhiteSpace(buffer[index]))
			{
				index--;
			}

			while (index >= 0 && !char.IsWhiteSpace(buffer[index]))
			{
				searchWord.Append(buffer[index]);
				index--;
			}

			searchWord.Reverse();
			return CppDefinitionKeywords.Contains(searchWord.ToString());
		}
	}
}
