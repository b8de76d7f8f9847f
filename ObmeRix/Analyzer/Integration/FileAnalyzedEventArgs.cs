using System;
using System.Collections.Generic;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
	/// <summary>
	/// Contains information about an analyzed file.
	/// </summary>
	public class FileAnalyzedEventArgs : EventArgs
	{
		/// <summary>
		/// These values are set once in the constructor and exposed read-only.
		/// </summary>
		private readonly IEnumerable<ErrorInfo> _messages;
		private readonly string _filePath;
		private readonly int _analyzedFilesCount;

		/// <summary>
		/// Analysis results.
		/// </summary>
		public IEnumerable<ErrorInfo> Messages
		{
			get
			{
				return _messages;
			}
		}

		/// <summary>
		/// Analyzed file path.
		/// </summary>
		public string FilePath
		{
			get
			{
				return _filePath;
			}
		}

		/// <summary>
		/// Amout of analyzed files.
		/// </summary>
		public int AnalyzedFilesCount
		{
			get
			{
				return _analyzedFilesCount;
			}
		}

		/// <summary>
		/// Constructs object with specified parameters.
		/// </summary>
		/// <param name="messages">Analysis results.</param>
		/// <param name="filePath">Processed file path.</param>
		/// <param name="analyzedFilesCount">Amout of analyzed files.</param>
		public FileAnalyzedEventArgs(IEnumerable<ErrorInfo> messages, string filePath, int analyzedFilesCount)
		{
			this._messages = messages;
			this._filePath = filePath;
			this._analyzedFilesCount = analyzedFilesCount;
		}
	}
}
