/*
 * Bit flags for analyzer modes; each mode has its own bit, so modes can be combined.
 */
using System;

namespace BelraVex.ObmeRix.CommonTypes
{
	[Flags]
	public enum AnalyzerMode
	{
		Viva64 = 0x01,
		VivaMP = 0x02,
		GA = 0x04,
		OP = 0x08,
		CS = 0x10,
		MISRA = 0x20,
		AUTOSAR = 0x40,
		OWASP = 0x80,
	}
}
