namespace BelraVex.ObmeRix
{
	#region Using dirs

	#endregion

	/// <summary>
	/// The language standards param cfg.
	/// </summary>
	internal static class LanguageStandardsParamCfg
	{
		/// <summary>
		/// The s t d_ c_90.
		/// </summary>
		public const string STD_C_90 = "c90";

		/// <summary>
		/// The s t d_ c_99.
		/// </summary>
		public const string STD_C_99 = "c99";

		/// <summary>
		/// The s t d_ c_11.
		/// </summary>
		public const string STD_C_11 = "c11";

		/// <summary>
		/// The s t d_ c_17.
		/// </summary>
		public const string STD_C_17 = "c17";

		/// <summary>
		/// The s t d_ c_23.
		/// </summary>
		public const string STD_C_23 = "c23";

		/// <summary>
		/// The s t d_ c plu s_98.
		/// </summary>
		public const string STD_CPP_98 = "c++98";

		/// <summary>
		/// The s t d_ c plu s_03.
		/// </summary>
		public const string STD_CPP_03 = "c++03";

		/// <summary>
		/// The s t d_ c plu s_11.
		/// </summary>
		public const string STD_CPP_11 = "c++11";

		/// <summary>
		/// The s t d_ c plu s_14.
		/// </summary>
		public const string STD_CPP_14 = "c++14";

		/// <summary>
		/// The s t d_ c plu s_17.
		/// </summary>
		public const string STD_CPP_17 = "c++17";

		/// <summary>
		/// The s t d_ c plu s_20.
		/// </summary>
		public const string STD_CPP_20 = "c++20";

		/// <summary>
		/// The s t d_ c plu s_23.
		/// </summary>
		public const string STD_CPP_23 = "c++23";

		/// <summary>
		/// The s t d_ c plu s_26.
		/// </summary>
		public const string STD_CPP_26 = "c++26";
	}
}
