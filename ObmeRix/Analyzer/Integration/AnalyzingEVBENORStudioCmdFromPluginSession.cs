/*
 * Handler delegates for the ErrorEncountered and FileAnalyzed session events.
 */
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
	public delegate void ErrorEncounteredHandler(object sender, ErrorEncounteredEventArgs e);

	public delegate void FileAnalyzedHandler(object sender, FileAnalyzedEventArgs e);
}
