/*
 * Represents the V_HASH_ONLY marker as a boolean set once in the constructor, with the marker text
 * as RuleCode. A true flag is written back as the bare marker, and a false flag as an empty
 * string.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class HashOnlyItem : ConfigItemBase
    {
        public const string HashOnlyPattern = "//V_HASH_ONLY";
        public override ConfigItemType TypeItem { get { return ConfigItemType.HashOnly; } }
        public bool HashOnly { get; }

        public HashOnlyItem(bool flag)
        {
            HashOnly = flag;
            RuleCode = HashOnlyPattern;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as HashOnlyItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // Items compare equal when their flags match.
            return this.HashOnly == item.HashOnly;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string Dump()
        {
            // The marker carries no value, so false is written as nothing.
            if (!HashOnly)
            {
                return "";
            }
            return HashOnlyPattern;
        }
    }
}
