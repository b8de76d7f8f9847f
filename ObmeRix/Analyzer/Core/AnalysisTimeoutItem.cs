/*
 * Holds an optional analysis timeout in milliseconds, set once in the constructor. Dump writes it
 * back as "//V_ANALYSIS_TIMEOUT <value>", or writes an empty string when the timeout is null.
 */
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class AnalysisTimeoutItem : ConfigItemBase
    {
        public const string AnalysisTimeoutPattern = "//V_ANALYSIS_TIMEOUT";
        public override ConfigItemType TypeItem { get { return ConfigItemType.AnalysisTimeout; } }
        public uint? TimeoutInMiliseconds { get; }

        public AnalysisTimeoutItem(uint? timeoutInMiliseconds)
        {
            TimeoutInMiliseconds = timeoutInMiliseconds;
            RuleCode = AnalysisTimeoutPattern;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as AnalysisTimeoutItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // This is a nullable comparison: two null timeouts are equal, and a null timeout never
            // equals a set one.
            return this.TimeoutInMiliseconds == item.TimeoutInMiliseconds;
        }

        public override int GetHashCode()
        {
            // A null timeout hashes as 0. Values above int.MaxValue wrap to negative numbers in
            // the default unchecked context, which changes only the hash value.
            return (int)this.TimeoutInMiliseconds.GetValueOrDefault();
        }

        public override string Dump()
        {
            if(TimeoutInMiliseconds == null)
            {
                return "";
            }

            return string.Format("{0} {1}", AnalysisTimeoutPattern, TimeoutInMiliseconds);
        }
    }
}
