/*
 * Combinable object-creation bits: ArgIndifferent is 1, NotLookToSubclass 8, TaintedDataSource 16.
 */
using System;

using BelraVex.ObmeRix.Analyzer.Core.Annotations;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations {
	[Flags]
	public enum ObjectCreationFlags {
		None = 0,
		ArgIndifferent = 1,
		NotLookToSubclass = 1 << 3,
		TaintedDataSource = 1 << 4,
	}
}
