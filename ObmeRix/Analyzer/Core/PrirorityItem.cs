/*
 * Carries the numeric CONFIG_PRIORITY of a config file. The pattern captures the digits after
 * "//CONFIG_PRIORITY::", the constructor stores them as a uint, and Dump writes them back in the
 * same form.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class PrirorityItem : ConfigItemBase
    {
        private const string CONFIG_PRIORITY = "CONFIG_PRIORITY";
        public const string PriorityName = "priority";

        /// <summary>
        /// Any text may come before the "//". Whitespace may follow "::", and the digit run must
        /// end the line, captured in the "priority" group.
        /// </summary>
        public static readonly string PrirorityPattern = @".*//" + CONFIG_PRIORITY + @"::\s*\b(?<" + PriorityName + @">\d+)\s*$";

        public override ConfigItemType TypeItem { get { return ConfigItemType.Prirority; } }
        public uint Prirority { get; } = UInt32.MaxValue;

        public PrirorityItem(uint priority)
        {
            // RuleCode includes the number, so for priority 5 it is "CONFIG_PRIORITY::5", without
            // the "//".
            RuleCode = CONFIG_PRIORITY + "::" + priority;
            Prirority = priority;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as PrirorityItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // Equality compares only the numeric priority.
            return this.Prirority == item.Prirority;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string Dump()
        {
            // For priority 5 this writes "//CONFIG_PRIORITY::5", which matches the pattern again.
            return "//" + CONFIG_PRIORITY + "::" + Prirority;
        }
    }
}
