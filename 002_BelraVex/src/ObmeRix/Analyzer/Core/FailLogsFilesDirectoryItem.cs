/*
 * Holds the directory given after //V_FAIL_LOGS_FILES_DIRECTORY in a config file: the regex
 * extracts the path text, the constructor strips quotes, Equals and GetHashCode compare that path,
 * and Dump writes the line back.
 */
using System;


namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class FailLogsFilesDirectoryItem : ConfigItemBase
    {
        #region Constants and Fields

        private const string V_FAIL_LOGS_FILES_DIRECTORY = "V_FAIL_LOGS_FILES_DIRECTORY";
        /// <summary>
        /// The lookbehind needs the marker followed by whitespace, and the lookahead allows only
        /// trailing whitespace, so the match runs from the first to the last non-space character;
        /// for '//V_FAIL_LOGS_FILES_DIRECTORY  "C:\logs" ' the match is "C:\logs" with its quotes.
        /// </summary>
        public const string RegexPattern = @"(?<=(^|\s*)\/\/" + V_FAIL_LOGS_FILES_DIRECTORY + @"\s+)((\S.*\S)|\S)(?=\s*$)";
        public readonly string FailLogsFilesDirectory;

        #endregion

        #region Properties and Indexers

        public override ConfigItemType TypeItem => ConfigItemType.FailLogsFilesDirectory;

        #endregion

        #region Constructors and Destructors

        public FailLogsFilesDirectoryItem(string failLogsFilesDirectory)
        {
            // Every double quote is removed, not only the surrounding ones, so "C:\logs" becomes
            // C:\logs.
            FailLogsFilesDirectory = failLogsFilesDirectory.Replace("\"", "");
        }

        #endregion

        #region Public Methods and Operators

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            // переключение не вовлекает использование других параметров для определения своего состояния и,
            // следовательно, при обработке другого такого же параметра случае тривиальной его перезаписи.
            return false;
        }

        public override bool Equals(object obj)
        {
            var failLogsFilesDirectoryItem = obj as FailLogsFilesDirectoryItem;
            if (failLogsFilesDirectoryItem == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            // String equality here is ordinal and case-sensitive, which keeps it consistent with
            // the hash below.
            return FailLogsFilesDirectory.Equals(failLogsFilesDirectoryItem.FailLogsFilesDirectory);
        }

        public override int GetHashCode()
        {
            return FailLogsFilesDirectory.GetHashCode();
        }

        public override string Dump()
        {
            return LineStartInEvbenorConfig + " " + FailLogsFilesDirectory;
        }
        #endregion

        /// <summary>
        /// Текст, с которого начинается комментарий в конфиг файле.
        /// </summary>
        public static readonly string LineStartInEvbenorConfig =
            @"//" + V_FAIL_LOGS_FILES_DIRECTORY;
    }
}
