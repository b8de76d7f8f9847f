using Microsoft.CodeAnalysis;

using BelraVex.EVBENORStudio.
	Analyzer.Core.Walkers;

namespace BelraVex.EVBENORStudio.
		Analyzer.Core.Walkers {
	/// <summary>
	/// Standard event signature; sender is the object raising the event.
	/// </summary>
	public delegate void AfterBlockVisitHandler(object sender,
			AfterBlockVisitEventArgs e);
}
