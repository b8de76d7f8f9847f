using BelraVex.EVBENORStudio.CommonTypes;

namespace BelraVex.EVBENORStudio.Analyzer.Integration
{
	public delegate void ErrorEncounteredHandler(object sender, ErrorEncounteredEventArgs e);
}
