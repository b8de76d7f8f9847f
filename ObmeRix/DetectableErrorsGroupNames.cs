/*
 * Display names of diagnostic groups, each string starting with a number and a period. OWASPCPP
 * and OWASPCS both read "OWASP" but carry the prefixes 7 and 2, and the 2 is also used by
 * Optimization.
 */
namespace BelraVex.ObmeRix
{
	public static class DetectableErrorsGroupNames
	{
		public const string Fails = "0. Fails";
		public const string GeneralAnalysis = "1. General Analysis";
		public const string Optimization = "2. Optimization";
		public const string _64Bit = "3. 64-bit";
		public const string CustomerSpecific = "4. Customers' Specific";
		public const string MISRA = "5. MISRA";
		public const string AUTOSAR = "6. AUTOSAR";
		public const string OWASPCPP = "7. OWASP";
		public const string OWASPCS = "2. OWASP";
	}
}
