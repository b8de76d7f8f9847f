/*
 * Reads the analysis-thread setting from a config line, checks it, and turns it into a thread
 * count. Parse tests the value against ValueRegex. Bad input gives an item with Value 0 and
 * ErrorMessage set; good input stores the number and whether it was a percentage. GetThreadCount
 * turns the stored value into a count for a given processor count. Dump writes a valid item back
 * in the text form it was read from, and writes nothing for an item that carries an error.
 */
using System;
using System.Text.RegularExpressions;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class AnalysisThreadsItem : ConfigItemBase
    {
        /// <summary>
        /// Matches a whole line made of the item name and an optional whitespace-separated value.
        /// The lazy value group stops before trailing whitespace, so "//V_ANALYSIS_THREADS 50%  "
        /// captures "50%". A bare name still matches, with the group left unset.
        /// </summary>
        public static readonly string RegexPattern = @"^\s*" + ItemName + @"(\s+(?<" + ValueGroupName + @">.*?))?\s*$";
        public const string ItemName = "//V_ANALYSIS_THREADS";
        public const string ValueGroupName = "value";

        /// <summary>
        /// One to nine digits give at most 999,999,999, which fits both uint and int, so neither
        /// the parse nor the later cast can overflow.
        /// </summary>
        private static readonly Regex ValueRegex = new Regex(@"^(?<number>\d{1,9})(?<percent>%?)$");

        public override ConfigItemType TypeItem { get { return ConfigItemType.AnalysisThreads; } }

        public uint Value { get; }

        public bool IsPercent { get; }

        public string ErrorMessage { get; }

        AnalysisThreadsItem(uint value, bool isPercent, string errorMessage)
        {
            Value = value;
            IsPercent = isPercent;
            this.ErrorMessage = errorMessage;
            this.RuleCode = ItemName;
        }

        internal static AnalysisThreadsItem Parse(string value, PVSRulesConfig.PVSConfigType configType, string filePath, int lineNumber)
        {
            Match match = ValueRegex.Match(value ?? string.Empty);
            uint number = match.Success ? UInt32.Parse(match.Groups["number"].Value) : 0;
            // When the match fails the group is empty, so isPercent is false.
            bool isPercent = match.Groups["percent"].Value.Length > 0;
            string fileLineString = string.Format("'{0}' at line {1}", filePath, lineNumber);
            // For example "0", "12a" and "150%" are rejected here, while "8" and "100%" pass.
            if (!match.Success || number == 0 || isPercent && number > 100u)
            {
                return new AnalysisThreadsItem(0, false, "Invalid value '" + value + "' of the " + ItemName + " setting in " + fileLineString + ". Specify the number of threads or a percentage of threads.");
            }
            // An absolute count such as "8" is refused in a solution-level file, which accepts
            // only a percentage such as "50%".
            if (!isPercent && configType == PVSRulesConfig.PVSConfigType.SolutionLevel)
            {
                return new AnalysisThreadsItem(0, false, "Invalid value '" + value + "' of the " + ItemName + " setting in " + fileLineString + ". Only a percentage of threads can be specified in the " + PVSRulesConfig.GetConfigTypeName(configType) + " .pvsconfig file.");
            }

            return new AnalysisThreadsItem(number, isPercent, null);
        }

        public int GetThreadCount(int processorCount)
        {
            if (!IsPercent)
            {
                return (int)Value;
            }

            // int times uint is computed as long, then divided as a double and rounded up. For
            // example, 6 processors at 30% gives 180 / 100 = 1.8, which becomes 2. Any accepted
            // percentage is at least 1, so a positive processorCount always yields at least one
            // thread.
            return (int)Math.Ceiling(processorCount * Value / 100.0);
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as AnalysisThreadsItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // ErrorMessage takes part in equality, so two rejected items with different messages
            // are not equal. The hash leaves it out, and equal items still hash alike.
            return
                Value == item.Value &&
                this.IsPercent == item.IsPercent &&
                this.ErrorMessage == item.ErrorMessage;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode() ^ IsPercent.GetHashCode();
        }

        public override string Dump()
        {
            if (ErrorMessage != null)
            {
                return "";
            }
            return string.Format("{0} {1}{2}", ItemName, Value, IsPercent ? "%" : "");
        }
    }
}
