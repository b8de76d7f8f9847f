/*
 * Mutable per-source-file record of analysis duration and memory use.
 */
using System;

namespace BelraVex.ObmeRix.Core
{
	public interface ITimeAndMemoryTracker
	{
		TimeSpan AnalysisTime { get; set; }
		/// <summary>
		/// Null when no memory figure was taken.
		/// </summary>
		long? MemoryUsage { get; set; }
		string SourceFilePath { get; set; }
	}
}
