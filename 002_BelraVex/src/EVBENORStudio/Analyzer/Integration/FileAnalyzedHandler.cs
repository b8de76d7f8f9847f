using BelraVex.EVBENORStudio.CommonTypes;

namespace BelraVex.EVBENORStudio.Analyzer.Integration
{
	public delegate void FileAnalyzedHandler(object sender, FileAnalyzedEventArgs e);
}
