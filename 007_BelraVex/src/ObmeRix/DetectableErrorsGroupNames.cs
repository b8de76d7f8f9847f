namespace BelraVex.ObmeRix
{
	#region Using dirs

	#endregion

	/// <summary>
	/// The group names of detectable errors.
	/// </summary>
	public static class DetectableErrorsGroupNames
	{
		/// <summary>
		/// Fails
		/// </summary>
		public const string Fails = "0. Fails";

		/// <summary>
		/// general diagnostic rules.
		/// </summary>
		public const string GeneralAnalysis = "1. General Analysis";

		/// <summary>
		/// The optimization.
		/// </summary>
		public const string Optimization = "2. Optimization";

		/// <summary>
		/// 64bits
		/// </summary>
		public const string _64Bit = "3. 64-bit";

		/// <summary>
		/// The customer's specific.
		/// </summary>
		public const string CustomerSpecific = "4. Customers' Specific";

		/// <summary>
		/// The MISRA.
		/// </summary>
		public const string MISRA = "5. MISRA";

		/// <summary>
		/// The AUTOSAR.
		/// </summary>
		public const string AUTOSAR = "6. AUTOSAR";

		/// <summary>
		/// The OWASP.
		/// </summary>
		public const string OWASPCPP = "7. OWASP";

		/// <summary>
		/// The OWASP.
		/// </summary>
		public const string OWASPCS = "2. OWASP";

		/// <summary>
		/// The optimization.
		/// </summary>
		public const string OptimizationCS = "3. Optimization";

	}
}
