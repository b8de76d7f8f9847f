/*
 * Bits for kinds of wrapping expression. Cast implicitly takes 1 after None, and All is 15.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils {
	[Flags]
	public enum WrappingExpressions {
		None = 0,
		Cast,
		CastAs = 1 << 1,
		ElementAccess = 1 << 2,
		Parenthesize = 1 << 3,
		All = Cast | CastAs | ElementAccess | Parenthesize,
	}
}
