using CommandLine;

using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Arguments of the credentials mode, which writes the registration name and serial number into
	/// a settings file instead of running analysis.
	/// </summary>
	sealed class CredentialsArguments : CommandLineArguments<CredentialsRunState>
	{
		[Option('u', "username", Required = true, HelpText = "Registration name.")]
		public string Username { get; set; }

		[Option('n', "serialNumber", Required = true, HelpText = "Registration serial number.")]
		public string SerialNumber { get; set; }

		/// <summary>
		/// Optional; when omitted, which settings file receives the credentials is decided outside
		/// this class.
		/// </summary>
		[Option('s', "settings", Required = false, HelpText = "Path to EVBENOR-Studio settings file, in which credentials will be written.")]
		public string Settings { get; set; }

		protected override string GetUtilityReturnValuesDescription()
		{
			return Resources.CommandLineUtilityReturnValuesDescription;
		}
	}
}
