/*
 * Declares a parameterless SolutionLoaded event handler delegate as an embedded interop type, with
 * warning 1591 about missing XML docs switched off.
 */
#pragma warning disable 1591

namespace Microsoft.VisualStudio.VCProjectEngine {
	using System.Runtime.InteropServices;

	using Microsoft.VisualStudio.OLE.Interop;

	#region Делегаты событий
	[System.Runtime.InteropServices.TypeIdentifier("0CD36BB6-D828-4DB9-91BF-AD493EE76B79", "Microsoft.VisualStudio.VCProjectEngine._dispVCProjectEngineEvents_SolutionLoadedEventHandler")]
	public delegate void _dispVCProjectEngineEvents_SolutionLoadedEventHandler();
	#endregion
}
