/*
 * Bits choosing the remove (1) and add (2) accessors; AllAccessors is both, 3.
 */
using System;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	[Flags]
	public enum ExplicitEventOptions {
		RemoveAccessor = 1 << 0,
		AddAccessor = 1 << 1,
		AllAccessors = RemoveAccessor | AddAccessor,
	}
}
