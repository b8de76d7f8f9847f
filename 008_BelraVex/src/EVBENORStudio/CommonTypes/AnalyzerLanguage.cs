/*
 * Bit flags naming analyzer source languages, each on its own bit.
 */
using System;

namespace BelraVex.ObmeRix.CommonTypes
{
	[Flags]
	public enum AnalyzerLanguage
	{
		Unknown = 0x01,
		CCpp = 0x02,
		Cs = 0x04,
		Java = 0x08,

		/// <summary>
		/// Combines the CCpp, Cs and Java bits, but not the bit of Unknown.
		/// </summary>
		Undefined = CCpp | Cs | Java
	}
}
