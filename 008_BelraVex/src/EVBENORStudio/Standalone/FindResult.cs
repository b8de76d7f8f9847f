/*
 * Searches text files line by line for a string, records each hit as a FindResult and publishes
 * the hits for data binding. FindTablessTextInFile reads a file and passes each non-blank line to
 * FindTablessText. In CppDefinition mode it also keeps the earlier lines in a buffer, so a keyword
 * on a previous line can qualify a match. FindTablessText tests the line after folding its spaces
 * and tabs, then finds the columns in the unfolded line. Hits for one file are collected locally,
 * then added in one batch to a SynchronizedBindingList, which raises its events on the
 * synchronization context it captured when it was created.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace BelraVex.ObmeRix.Standalone
{
	/// <summary>
	/// One match: the file, the trimmed line text, a zero-based line number, and a column span
	/// whose end is exclusive, measured in the line before trimming.
	/// </summary>
	public struct FindResult
	{
		public String Filename;
		public String Line;
		public String OrigSearchString;
		public int StartingLine;
		public int StartingColumn;
		public int EndingColumn;

		public FindResult(String filename, String line, int startingLine, int startingColumn, int endingColumn, String originalSearchString)
		{
			this.Filename = filename;
			this.Line = line;
			this.StartingLine = startingLine;
			this.StartingColumn = startingColumn;
			this.EndingColumn = endingColumn;
			this.OrigSearchString = originalSearchString;
		}

		/// <summary>
		/// StartingLine is zero-based, so a hit on the first line of a.cpp shows as "a.cpp(1):
		/// text".
		/// </summary>
		public String DisplayResult => $"{Filename}({StartingLine + 1}): {Line}";

		public override int GetHashCode()
		{
			// Only the three position fields are hashed; values equal under Equals always share
			// them, so equal results hash alike.
			return this.StartingLine ^ this.StartingColumn ^ this.EndingColumn;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;

			return obj.GetType() == typeof(FindResult) && this.Equals((FindResult)obj);
		}

		public bool Equals(FindResult res)
		{
			// All six fields must match, and the strings are compared with ordinal, case-sensitive
			// Equals.
			return this.StartingLine == res.StartingLine 
				&& this.StartingColumn == res.StartingColumn 
				&& this.EndingColumn == res.EndingColumn
				&& (this.Filename.Equals(res.Filename) && this.Line.Equals(res.Line) && this.OrigSearchString.Equals(res.OrigSearchString));
		}

		public static bool operator == (FindResult findRes1, FindResult findRes2)
		{
			return findRes1.Equals(findRes2);
		}

		public static bool operator !=(FindResult findRes1, FindResult findRes2)
		{
			return !findRes1.Equals(findRes2);
		}

	}// end structure FindResult

	public static class CodeSearchUtils
	{
		/// <summary>
		/// Swaps characters pairwise from both ends, in place. For "abcd", len is 2, so 0↔3 and 1↔2
		/// are swapped, giving "dcba". Lengths 0 and 1 are left as they are. IsCppDefinition relies
		/// on this to restore a word it collected backwards.
		/// </summary>
		public static void Reverse(this StringBuilder text)
		{
			if (text.Length > 1)
			{
				var len = text.Length / 2;
				for (int i = 0; i < len; i++)
				{
					var startFromEnd = text.Length - (i + 1);
					var cFromStart = text[i];
					var cFromEnd = text[startFromEnd];

					text[i] = cFromEnd;
					text[startFromEnd] = cFromStart;
				}
			}
		}

		/// <summary>
		/// Outside WholeWord mode these count as identifier characters, so "b" is not a separate
		/// word inside "a_b".
		/// </summary>
		private static readonly List<char> BoundaryChars = new List<char>() { '_', '$' };

		/// <summary>
		/// Exact, case-sensitive tokens that mark the following word as a definition in
		/// CppDefinition mode.
		/// </summary>
		private static readonly List<string> CppDefinitionKeywords = new List<string>() { "class", "struct", "union", "define", "#define" };

		/// <summary>
		/// Collapses each run of spaces and tabs into a single space; other whitespace is kept. For
		/// example, "a \t\tb" becomes "a b".
		/// </summary>
		public static String FoldWhitespacesIntoSpaces(String Line)
		{
			var foldedString = new StringBuilder(Line.Length);
			bool spaceAdded = false;

			foreach (var curChar in Line)
			{
				if (curChar != ' ' && curChar != '\t')
				{
					spaceAdded = false;
					foldedString.Append(curChar);
				}
				else if (!spaceAdded)
				{
					spaceAdded = true;
					foldedString.Append(' ');
				}
			}
			return foldedString.ToString();
		}

		/// <summary>
		/// Returns the first occurrence whose neighbours are both word boundaries or ends of the
		/// string. A rejected hit restarts the search one character later. For "ab" in "abc ab",
		/// the hit at 0 is followed by 'c' and rejected, and the hit at 4 ends the string, so 4 is
		/// returned.
		/// </summary>
		public static int IndexOfWholeWord(String target, String value, StringComparison flags, SearchMode searchMode)
		{
			var startPosition = 0;
			while (startPosition < target.Length)
			{
				startPosition = target.IndexOf(value, startPosition, flags);
				if (startPosition == -1)
					return -1;

				var leftBoundary = true;
				if (startPosition > 0)
					leftBoundary = IsWordBoundary(searchMode, target[startPosition - 1], BoundaryChars);

				var rightBoundary = true;
				if (startPosition + value.Length < target.Length)
					rightBoundary = IsWordBoundary(searchMode, target[startPosition + value.Length], BoundaryChars);

				if (leftBoundary && rightBoundary)
					return startPosition;

				startPosition++;
			}

			return -1;
		}

		/// <summary>
		/// WholeWord treats any character that is not a letter or digit as a boundary; other modes
		/// also exclude the characters in boundaryChars.
		/// </summary>
		private static bool IsWordBoundary(SearchMode searchMode, char targetPosition, ICollection<char> boundaryChars)
		{
			if (searchMode == SearchMode.WholeWord)
				return !char.IsLetterOrDigit(targetPosition);

			return !char.IsLetterOrDigit(targetPosition) && !boundaryChars.Contains(targetPosition);
		}

		/// <summary>
		/// Skips trailing whitespace, collects the last word backwards, reverses it and checks it
		/// against the keyword list; for "struct  " the word is "struct". An empty or
		/// all-whitespace buffer gives an empty word, so the result is false.
		/// </summary>
		private static bool IsCppDefinition(StringBuilder buffer)
		{
			var strBuffer = new StringBuilder();

			int i = buffer.Length - 1;
			for (; i >= 0 && char.IsWhiteSpace(buffer[i]); i--) { }
			for (; i >= 0 && !char.IsWhiteSpace(buffer[i]); i--)
				strBuffer.Append(buffer[i]);

			strBuffer.Reverse();

			return CppDefinitionKeywords.Contains(strBuffer.ToString());
		}

		public static void FindTablessText(String TablessTextToFind, String TextToFind, String name, ref List<FindResult> MatchesInFile, StringComparison flags, SearchMode searchMode, String OrigLine, int lineNumber, ref bool Result, StringBuilder readBuffer)
		{
			var line = FoldWhitespacesIntoSpaces(OrigLine);
			var indexOfMatch = searchMode == SearchMode.Simple
				? line.IndexOf(TablessTextToFind, flags)
				: IndexOfWholeWord(line, TablessTextToFind, flags, searchMode);

			if (indexOfMatch == -1)
				return;

			if (searchMode == SearchMode.CppDefinition)
			{
				var buffer = new StringBuilder(line.Substring(0, indexOfMatch));

				// A definition match stands in two cases: the folded text before it ends in a
				// keyword, or nothing precedes it and the last word of the earlier lines is a
				// keyword, as with "class" on one line and the name at the start of the next.
				if (!IsCppDefinition(buffer) &&
				    (!string.IsNullOrEmpty(buffer.ToString()) || !IsCppDefinition(readBuffer)))
				{
					// A rejected CppDefinition candidate leaves Result as earlier matches set it.
					return;
				}
			}

			// Columns come from a search of the original line for TextToFind. If that search
			// fails, the span covers the whole original line.
			var matchIndex = searchMode == SearchMode.Simple
				? OrigLine.IndexOf(TextToFind, flags)
				: IndexOfWholeWord(OrigLine, TextToFind, flags, searchMode);

			if (matchIndex != -1)
				MatchesInFile.Add(new FindResult(name, OrigLine.Trim(), lineNumber, matchIndex, matchIndex + TextToFind.Length, TextToFind));
			else
				MatchesInFile.Add(new FindResult(name, OrigLine.Trim(), lineNumber, 0, OrigLine.Length, TextToFind));

			// Result is only ever set to true, so across calls it tells whether any line matched.
			Result = true;
		}

		public static void FindTablessTextInFile(String TablessTextToFind, String TextToFind, String name, SynchronizedBindingList<FindResult> results, StringComparison flags, SearchMode searchMode, ref bool Result, BackgroundWorker bgw = null)
		{
			int lineNumber = 0;
			try
			{
				var matchesInFile = new List<FindResult>();
				using (var fileStreamReader = new StreamReader(name))
				{
					var readBuffer = new StringBuilder();
					while (!fileStreamReader.EndOfStream)
					{
						// Returning here skips the batch add, so hits already found in this file
						// are not published.
						if (bgw != null && bgw.CancellationPending)
							return;

						var line = fileStreamReader.ReadLine();
						// Blank lines are not searched but still advance lineNumber and, in
						// CppDefinition mode, are added to readBuffer.
						if (!string.IsNullOrWhiteSpace(line))
							FindTablessText(TablessTextToFind, TextToFind, name, ref matchesInFile, flags, searchMode, line,
								lineNumber, ref Result, readBuffer);

						// The line is appended after the search, so readBuffer holds only the
						// lines before the current one.
						if (searchMode == SearchMode.CppDefinition)
							readBuffer.AppendLine(line);

						lineNumber++;
					}
				}

				if (matchesInFile.Count > 0)
				{
					// Events are muted during the batch and a single reset is raised afterwards,
					// instead of one event per added hit.
					results.RaiseListChangedEvents = false;
					foreach (var match in matchesInFile)
						results.Add(match);
					results.RaiseListChangedEvents = true;
					results.ResetBindings();
				}
			}
			catch (ThreadAbortException)
			{ }
		}
	} // end class CodeSearchUtils

	/// <summary>
	/// Captures the SynchronizationContext current at construction. Send blocks the caller until
	/// the handlers have run on that context; with no context, events are raised on the calling
	/// thread.
	/// </summary>
	public class SynchronizedBindingList<T> : BindingList<T>
	{
		private SynchronizationContext ctx = SynchronizationContext.Current;

		protected override void OnAddingNew(AddingNewEventArgs e)
		{
			if (ctx == null)
			{
				BaseAddingNew(e);
				return;
			}

			ctx.Send((a) => BaseAddingNew(e), null);
		}

		private void BaseAddingNew(AddingNewEventArgs e)
		{
			base.OnAddingNew(e);
		}

		protected override void OnListChanged(ListChangedEventArgs e)
		{
			if (ctx == null)
			{
				BaseListChanged(e);
				return;
			}

			ctx.Send((a) => BaseListChanged(e), null);
		}

		private void BaseListChanged(ListChangedEventArgs e)
		{
			  base.OnListChanged(e);
		}
	}
}// end namespace BelraVex.ObmeRix.Standalone
