/*
 * Holds the ENFORCE_SUPPRESS_FILE_SYNC marker as a boolean set once in the constructor, with the
 * marker text as RuleCode. Dump writes the bare marker for true and an empty string for false.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class EnforceSuppressFileSyncItem : ConfigItemBase
    {
        public const string EnforceSuppressFileSyncPattern = "//ENFORCE_SUPPRESS_FILE_SYNC";
        public override ConfigItemType TypeItem { get { return ConfigItemType.EnforceSuppressFileSync; } }
        public bool EnforceSuppressFileSync { get; }

        public EnforceSuppressFileSyncItem(bool enforce)
        {
            EnforceSuppressFileSync = enforce;
            RuleCode = EnforceSuppressFileSyncPattern;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as EnforceSuppressFileSyncItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // The flag alone decides equality, because RuleCode never differs between instances.
            return this.EnforceSuppressFileSync == item.EnforceSuppressFileSync;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string Dump()
        {
            // With no value on the marker line, false can only be written as nothing.
            if (!EnforceSuppressFileSync)
            {
                return "";
            }
            return EnforceSuppressFileSyncPattern;
        }
    }
}
