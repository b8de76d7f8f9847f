/*
 * Unsigned bits that pick parts of an assembly name; ALL ORs the five into 0xA7.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils {
	[Flags]
	internal enum AssemblyNameDisplayFlags : uint {
		VERSION = 0x1,
		CULTURE = 0x2,
		PUBLIC_KEY_TOKEN = 0x4,
		PROCESSORARCHITECTURE = 0x20,
		RETARGETABLE = 0x80,
		ALL = VERSION | CULTURE | PUBLIC_KEY_TOKEN |
		      PROCESSORARCHITECTURE | RETARGETABLE,
	}
}
