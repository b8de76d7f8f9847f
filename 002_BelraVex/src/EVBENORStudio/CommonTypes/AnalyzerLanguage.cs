/*
 * A flag set of analyzable languages; Undefined combines the three concrete languages, but not
 * Unknown.
 */
using System;

namespace BelraVex.ObmeRix.CommonTypes
{
	[Flags]
	public enum AnalyzerLanguage
	{
		Unknown = 1,

		CCpp = 2,
		Cs = 4,
		Java = 8,

		Undefined = CCpp | Cs | Java
	}
}
