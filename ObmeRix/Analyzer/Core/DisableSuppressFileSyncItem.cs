/*
 * Turns the DISABLE_SUPPRESS_FILE_SYNC marker into a boolean fixed at construction, using the
 * marker text as RuleCode. When writing, only a true flag is emitted, as the marker alone; false
 * yields an empty string.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class DisableSuppressFileSyncItem : ConfigItemBase
    {
        public const string DisableSuppressFileSyncPattern = "//DISABLE_SUPPRESS_FILE_SYNC";
        public override ConfigItemType TypeItem { get { return ConfigItemType.DisableSuppressFileSync; } }
        public bool DisableSuppressFileSync { get; }

        public DisableSuppressFileSyncItem(bool disable)
        {
            DisableSuppressFileSync = disable;
            RuleCode = DisableSuppressFileSyncPattern;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as DisableSuppressFileSyncItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // Only the flag decides equality, since every instance has the same RuleCode.
            return this.DisableSuppressFileSync == item.DisableSuppressFileSync;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string Dump()
        {
            // The marker takes no argument, so a false flag cannot be written and is dropped.
            if (!DisableSuppressFileSync)
            {
                return "";
            }
            return DisableSuppressFileSyncPattern;
        }
    }
}
