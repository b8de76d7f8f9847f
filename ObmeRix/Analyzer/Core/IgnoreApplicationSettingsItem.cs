/*
 * Reads the V_IGNORE_GLOBAL_SETTINGS switch as ON or OFF into a boolean, and writes it back in the
 * same form. Unlike the bare-marker items, Dump writes a line for both states, so an explicit OFF
 * survives a round trip.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class IgnoreApplicationSettingsItem : ConfigItemBase
    {
        private const string OFF = "OFF";
        private const string ON = "ON";
        private const string V_IGNORE_GLOBAL_SETTINGS = "V_IGNORE_GLOBAL_SETTINGS";
        /// <summary>
        /// Any text may come before the "//". The value must be exactly ON or OFF in upper case,
        /// and it must end the line; its text is exposed through the "ignore" group.
        /// </summary>
        public static string IgnoreApplicationSettingsPattern = @".*//" + V_IGNORE_GLOBAL_SETTINGS + @"\s+\b(?<" + IgnoreStateName + @">OFF|ON)\s*$";
        public const string IgnoreStateName = "ignore";

        public override ConfigItemType TypeItem { get { return ConfigItemType.IgnoreApplicationSettings; } }

        /// <summary>
        /// A public mutable field. Equals and Dump read its current value, so setting it after
        /// construction changes both.
        /// </summary>
        public bool IgnoreState = false;

        public IgnoreApplicationSettingsItem(bool ignoreState)
        {
            IgnoreState = ignoreState;
            // RuleCode here is the bare name, without the leading "//".
            this.RuleCode = V_IGNORE_GLOBAL_SETTINGS;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as IgnoreApplicationSettingsItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            return this.IgnoreState == item.IgnoreState;
        }

        public override int GetHashCode()
        {
            // A per-type constant hash, which stays consistent with Equals, since equal items
            // always hash alike.
            return typeof(IgnoreApplicationSettingsItem).GetHashCode();
        }

        public override string Dump()
        {
            if (!IgnoreState)
                return "//" + V_IGNORE_GLOBAL_SETTINGS + " " + OFF;
            else
                return "//" + V_IGNORE_GLOBAL_SETTINGS + " " + ON;
        }
    }
}
