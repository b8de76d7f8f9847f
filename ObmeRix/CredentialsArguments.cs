/*
 * Defines the credentials verb for the CommandLine parser, with options for a registration name, a
 * serial number, an optional settings file path and a license-info flag.
 */
using CommandLine;

using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// The verb name is the shared Credentials constant, so it also appears in
	/// AdditionalWorkingModesArgumentNames.All.
	/// </summary>
	[Verb(AdditionalWorkingModesArgumentNames.Credentials, HelpText = "Allows entering license information")]
	sealed class CredentialsArguments : CommandLineArguments<CredentialsRunState>
	{
		[Option('u', "username", Required = true, HelpText = "Registration name.")]
		public string Username { get; set; }

		[Option('n', "serialNumber", Required = true, HelpText = "Registration serial number.")]
		public string SerialNumber { get; set; }

		[Option('s', "settings", Required = false, HelpText = "Path to EVBENOR-Studio settings file, in which credentials will be written.")]
		public string Settings { get; set; }

		/// <summary>
		/// This alternate option fills UserName, which is a separate property from Username.
		/// </summary>
		[Option("userName", Required = false, HelpText = "Registration name (the same as --username).")]
		public string UserName { get; set; }

		/// <summary>
		/// This alternate option fills LicenseKey, not SerialNumber.
		/// </summary>
		[Option("licenseKey", Required = false, HelpText = "Registration serial number (the same as --serialNumber).")]
		public string LicenseKey { get; set; }

		[Option("licenseInfo", Required = false, HelpText = "Print the license information of the settings file.")]
		public bool LicenseInfo { get; set; }

		protected override string GetUtilityReturnValuesDescription()
		{
			return Resources.CommandLineUtilityReturnValuesDescription;
		}
	}
}
