/*
 * Event handler signature that receives the sender and an AfterBlockVisitEventArgs, following the
 * usual .NET event shape.
 */
using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.
	Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.
		Analyzer.Core.Walkers {
	public delegate void AfterBlockVisitHandler(object sender,
			AfterBlockVisitEventArgs e);
}
