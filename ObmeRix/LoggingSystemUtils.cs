using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Helpers of the command line's logging options.
	/// </summary>
	public static class LoggingSystemUtils
	{
		/// <summary>
		/// The version of the raw log's format, written into the utility event.
		/// </summary>
		public const int version = 1;

		/// <summary>
		/// Throws (with the reason) when the log file cannot be written: its folder is missing or
		/// the file cannot be opened for writing. An existing file is left as it was.
		/// </summary>
		public static void VerifyFileWritable(string path)
		{
			var fullPath = Path.GetFullPath(path);
			if (Directory.Exists(fullPath))
				throw new IOException($"The log path '{fullPath}' is a directory.");

			var existed = File.Exists(fullPath);
			using (new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.Write))
			{
			}
			if (!existed)
				File.Delete(fullPath);
		}

		/// <summary>
		/// The names of the set categories, e.g. Backend | General gives ["General", "Backend"].
		/// </summary>
		public static List<string> FlagsToStrings(LoggingSystemCategory categories) =>
			Enum.GetValues(typeof(LoggingSystemCategory)).Cast<LoggingSystemCategory>()
				.Where(flag => flag != LoggingSystemCategory.None && flag != LoggingSystemCategory.All && categories.HasFlag(flag))
				.Select(flag => flag.ToString()).ToList();
	}
}
