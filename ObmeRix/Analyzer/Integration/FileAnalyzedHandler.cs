/*
 * Handler type for file-analyzed events, taking sender plus FileAnalyzedEventArgs.
 */
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
	public delegate void FileAnalyzedHandler(object sender, FileAnalyzedEventArgs e);
}
