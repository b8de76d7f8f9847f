/*
 * Unsigned single-bit constants (1, 2, 4) that combine with bitwise OR.
 */
namespace BelraVex.ObmeRix.Analyzer.Core.Utils {
	internal static class ASM_CACHE {
		public const uint ZAP = 0x1,
		                  GAC = 0x2,
		                  DOWNLOAD = 0x4;
	}
}
