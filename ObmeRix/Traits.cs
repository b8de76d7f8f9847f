/*
 * Holds compile-time string constants: the language standard names used for analyzer settings, and
 * the named-pipe root, endpoint name and message size limit used to reach the analyzer service.
 */
using System.Resources;
using System.Windows.Forms;
using R = BelraVex.ObmeRix.Resources;
using System.ComponentModel.Design.Serialization;

namespace BelraVex.ObmeRix
{
	internal static class LanguageStandardsParamCfg
	{
		public const string STD_C_90 = "c90";
		public const string STD_C_99 = "c99";
		public const string STD_C_11 = "c11";
		public const string STD_C_17 = "c17";
		public const string STD_C_20 = "c20";
		public const string STD_CPP_98 = "c++98";
		public const string STD_CPP_03 = "c++03";
		public const string STD_CPP_11 = "c++11";
		public const string STD_CPP_14 = "c++14";
		public const string STD_CPP_17 = "c++17";
		public const string STD_CPP_20 = "c++20";
	}

}
namespace BelraVex.ObmeRix.Analyzer.Integration
{
	internal static class AnalyzerPipeCredentials
	{
		public const string PipeRoot = "net.pipe://localhost/";
		/// <summary>
		/// Because these are const, their values are copied into every use site at compile time, so
		/// a change takes effect only in code that is recompiled.
		/// </summary>
		public const string EndpointName = "EVBENORStudioAnalyzer";

		/// <summary>
		/// 500 &lt;&lt; 20 = 524,288,000 bytes, the largest message the pipe binding accepts.
		/// </summary>
		public const long MaxMessageSize = 500 << 20;  // 500mb
	}

}
