using CommandLine;
using CommandLine.Text;

namespace BelraVex.ObmeRix
{
	sealed class AdditionalWorkingModesParser
	{
		/// <summary>
		/// Sharing one mutually exclusive set means only one additional working mode verb can be
		/// given per invocation.
		/// </summary>
		[VerbOption(
			AdditionalWorkingModesArgumentNames.Credentials,
			HelpText = "Allows entering license information",
			MutuallyExclusiveSet = MutuallyExclusiveSets.Main
		)]
		public CredentialsArguments Credentials { get; set; }

		[HelpVerbOption]
		public string GetUsage(string verb)
		{
			// Returns an empty string, so help requested for a verb prints no text from this
			// class.
			return string.Empty;
		}

		/// <summary>
		/// Builds help text from the option attributes of a fresh instance; its property values
		/// play no part.
		/// </summary>
		internal static string GetOptionsDescriprion()
		{
			var helpText = new HelpText();
			helpText.AddOptions(new AdditionalWorkingModesParser());

			return helpText.ToString();
		}

		internal static class MutuallyExclusiveSets
		{
			public const string Main = "main";
		}
	}
}
