namespace BelraVex.ObmeRix.Analyzer.Core
{
	#region Using dirs

	using System;
	using System.Linq;
	#endregion

	/// <summary>
	/// Element of PVSConfiguration.
	/// </summary>
	public class FailLogsFilesDirectoryItem : ConfigItemBase
	{
		#region Singleton

		/// <summary>
		/// Directory for the fail logs files.
		/// </summary>
		public readonly string FailLogsFilesDirectory;
		#endregion

		#region Implement of ConfigItemBase

		/// <summary>
		/// Type
		/// </summary>
		public override ConfigItemType TypeItem
		{
			get { return ConfigItemType.FailLogsFilesDirectory; }
		}

		private const string V_FAIL_LOGS_FILES_DIRECTORY = "V_FAIL_LOGS_FILES_DIRECTORY";
		/// <summary>
		/// This is built from the same key as RegexPattern, so Dump output parses back.
		/// </summary>
		public static readonly string LineStartInPvsConfig = SwitchLineStart + V_FAIL_LOGS_FILES_DIRECTORY;

		/// <summary>
		/// Pattern matching the directory value of the config line.
		/// </summary>
		public const string RegexPattern = @"(?<=(^|\s*)\/\/" + V_FAIL_LOGS_FILES_DIRECTORY + @"\s+)((\S.*\S)|\S)(?=\s*$)";

		/// <summary>
		/// Creates the item; quotes are removed from the directory.
		/// </summary>
		public FailLogsFilesDirectoryItem(string failLogsFilesDirectory)
		{
			// Every quote is stripped, not only outer ones, so quoted and unquoted paths compare
			// equal. A null argument throws here.
			this.FailLogsFilesDirectory = failLogsFilesDirectory.Replace("\"", "");
		}

		/// <summary>
		/// Can't add to other items.
		/// </summary>
		/// <param name="otherItem"></param>
		/// <returns></returns>
		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			// Each item holds its own directory and never merges into another item.
			return false;
		}

		/// <summary>
		/// Compare two items. 
		/// </summary>
		/// <param name="obj">Item to compare</param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			FailLogsFilesDirectoryItem itemToCompare = obj as FailLogsFilesDirectoryItem;

			if (itemToCompare == null)
			{
				return false;
			}

			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}

			// This is an ordinal, case-sensitive comparison. "C:\Logs" and "c:\logs" are different
			// items.
			return this.FailLogsFilesDirectory.Equals(itemToCompare.FailLogsFilesDirectory);
		}

		/// <summary>
		/// HashCode
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Dump for item.
		/// </summary>
		/// <returns></returns>
		public override string Dump()
		{
			// A single space separates the key from the value. The value is written unquoted
			// because quotes were removed in the constructor.
			return LineStartInPvsConfig + " " + FailLogsFilesDirectory;
		}
		#endregion
	}
}
