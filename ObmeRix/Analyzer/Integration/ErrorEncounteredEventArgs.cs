/*
 * Declares the handler type for error-encountered events in the standard sender-plus-arguments
 * form.
 */
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
	public delegate void ErrorEncounteredHandler(object sender, ErrorEncounteredEventArgs e);
}
