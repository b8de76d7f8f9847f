/*
 * Represents the V_ENABLE_FALSE_ALARMS_WITH_HASH marker as a boolean. The constructor argument
 * named disable is stored unchanged, so passing true turns the flag on. Dump writes the marker
 * only for a true flag.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class EnableFalseAlarmsWithHashItem : ConfigItemBase
    {
        public const string EnableFalseAlarmsWithHashPattern = "//V_ENABLE_FALSE_ALARMS_WITH_HASH";
        public override ConfigItemType TypeItem { get { return ConfigItemType.EnableFalseAlarmsWithHash; } }
        public bool EnableFalseAlarmsWithHash { get; }

        public EnableFalseAlarmsWithHashItem(bool disable)
        {
            EnableFalseAlarmsWithHash = disable;
            RuleCode = EnableFalseAlarmsWithHashPattern;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as EnableFalseAlarmsWithHashItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // Equality rests solely on the stored flag.
            return this.EnableFalseAlarmsWithHash == item.EnableFalseAlarmsWithHash;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string Dump()
        {
            // An empty string for false, because the line form is just the marker with no value.
            if (!EnableFalseAlarmsWithHash)
            {
                return "";
            }
            return EnableFalseAlarmsWithHashPattern;
        }
    }
}
