/*
 * Holds the fail logs directory from a config line as a read-only string with quotes stripped.
 * Dump rebuilds the directive from the shared line prefix.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	public class FailLogsFilesDirectoryItem : ConfigItemBase
	{
		public override ConfigItemType TypeItem => ConfigItemType.FailLogsFilesDirectory;

		public readonly string FailLogsFilesDirectory;

		/// <summary>
		/// Initializing from a constant declared below is fine, because constants are compile-time
		/// values and do not depend on static field order.
		/// </summary>
		public static readonly string LineStartInEvbenorConfig = "//" + V_FAIL_LOGS_FILES_DIRECTORY;
		private const string V_FAIL_LOGS_FILES_DIRECTORY = "V_FAIL_LOGS_FILES_DIRECTORY";
		public const string RegexPattern = @"(?<=(^|\s*)\/\/V_FAIL_LOGS_FILES_DIRECTORY\s+)((\S.*\S)|\S)(?=\s*$)";


		public FailLogsFilesDirectoryItem(string failLogsFilesDirectory)
		{
			// Strips every double quote, so a quoted path is stored bare.
			FailLogsFilesDirectory = failLogsFilesDirectory.Replace("\"", "");
		}

		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			return false;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is FailLogsFilesDirectoryItem otherItem)) return false;

			return ReferenceEquals(this, obj)
				|| FailLogsFilesDirectory.Equals(otherItem.FailLogsFilesDirectory);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string Dump() => LineStartInEvbenorConfig + " " + FailLogsFilesDirectory;
	}
}
