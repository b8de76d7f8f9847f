/*
 * Unsigned flag bits, 1 and 2, that combine with OR into one value.
 */
namespace BelraVex.ObmeRix.Analyzer.Core.Utils {
	internal static class CANOF {
		public const uint PARSE_DISPLAY_NAME = 0x1;
		public const uint SET_DEFAULT_VALUES = 0x2;
	}
}
