/*
 * Holds the lines of one source file together with its project name, path and settings.
 */
using System;


namespace BelraVex.ObmeRix.Analyzer.Core {
#nullable enable
	public class SourceFileInfo {
		public string CurrentProjectName { get; }
		string[] SourceFileBody { get; }

		/// <summary>
		/// Trailing whitespace is trimmed on each read. The index is zero-based, and an index out
		/// of range throws IndexOutOfRangeException.
		/// </summary>
		public string? this[int index] => SourceFileBody[index].TrimEnd();
		public int LinesCount => SourceFileBody.Length;
		public string FilePath { get; }
		public ApplicationSettings Settings { get; }

		public SourceFileInfo(
			string currentProjectName,
			string filePath,
			string[] sourceFileBody,
			ApplicationSettings settings
		) {
			CurrentProjectName = currentProjectName;
			FilePath = filePath;
			SourceFileBody = sourceFileBody;
			Settings = settings;
		}
	}
}
#nullable disable
