using System;

namespace BelraVex.ObmeRix.Standalone
{
	/// <summary>
	/// This struct represents a search result.
	/// </summary>
	public struct FindResult
	{
		/// <summary>
		/// Filename of the found search result.
		/// </summary>
		public string Filename;

		/// <summary>
		/// String of the found search result, just the one Line that includes the searchString.
		/// </summary>
		public string Line;

		/// <summary>
		/// Linenumber that contains the found find result. (starts with 0)
		/// </summary>
		public int StartingLine;

		/// <summary>
		/// Start column in the found line, that contains the founde search result. (starts with 0)
		/// </summary>
		public int StartingColumn;

		/// <summary>
		/// End column in the found line, that contains the found search result. (starts with 0)
		/// </summary>
		public int EndingColumn;

		/// <summary>
		/// The original searched text
		/// </summary>
		public string OrigSearchString;

		public FindResult(string filename, string line, int startingLine, int startingColumn, int endingColumn, string originalSearchString)
		{
			Filename = filename;
			Line = line;
			StartingLine = startingLine;
			StartingColumn = startingColumn;
			EndingColumn = endingColumn;
			OrigSearchString = originalSearchString;
		}

		/// <summary>
		/// Returns the found search result formatted
		/// </summary>
		public string DisplayResult
		{
			get
			{
				// StartingLine is stored 0-based but shown 1-based, e.g. 9 displays as "file(10):
				// text".
				return (string.Format("{0}({1}): {2}", Filename, StartingLine + 1, Line));
			}
		}

		/// <summary>
		/// Filename, line text and search string are left out of the hash; Equals still compares
		/// them, so equal results always hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return StartingLine ^ StartingColumn ^ EndingColumn;
		}

		public override bool Equals(object obj)
		{
			// Boxed results of other types and null are never equal; the exact type check is
			// enough because structs cannot be derived from.
			if (obj == null || obj.GetType() != typeof(FindResult))
				return false;

			return this.Equals((FindResult)obj);
		}

		public bool Equals(FindResult res)
		{
			// Filename, Line and OrigSearchString must be non-null on this instance or this call
			// throws.
			return (this.StartingLine == res.StartingLine &&
					this.StartingColumn == res.StartingColumn &&
					this.EndingColumn == res.EndingColumn &&
					this.Filename.Equals(res.Filename) &&
					this.Line.Equals(res.Line) &&
					this.OrigSearchString.Equals(res.OrigSearchString)
			);
		}
		public static bool operator ==(FindResult findRes1, FindResult findRes2)
		{
			return findRes1.Equals(findRes2);
		}
		public static bool operator !=(FindResult findRes1, FindResult findRes2)
		{
			return !findRes1.Equals(findRes2);
		}
	}
}
