/*
 * Combinable property-type bits; NotLookToSubclass is the lowest bit, 1.
 */
using System;

using BelraVex.ObmeRix.Analyzer.Core.Annotations;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations {
	[Flags]
	public enum PropertyTypeFlags {
		None = 0,
		NotLookToSubclass = 1,
	}
}
