using CommandLine;
using CommandLine.Text;

namespace BelraVex.ObmeRix
{
	sealed class AdditionalWorkingModesParser
	{
		/// <summary>
		/// The verbs (their name and help text stand on the verb classes, as the parser reads them).
		/// </summary>
		internal static readonly System.Type[] Verbs = { typeof(CredentialsArguments), typeof(SuppressionArguments) };

		public CredentialsArguments Credentials { get; set; }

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
			helpText.AddVerbs(Verbs);

			return helpText.ToString();
		}

		internal static class MutuallyExclusiveSets
		{
			public const string Main = "main";
		}
	}
}
