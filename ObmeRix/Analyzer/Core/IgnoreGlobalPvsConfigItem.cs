/*
 * Represents IGNORE_GLOBAL_PVSCONFIG as a boolean fixed in the constructor. RegexPattern
 * recognises a line holding only the marker. Dump writes "//IGNORE_GLOBAL_PVSCONFIG" for true and
 * an empty string for false.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class IgnoreGlobalPvsConfigItem : ConfigItemBase
    {
        public override ConfigItemType TypeItem { get { return ConfigItemType.IgnoreGlobalPvsConfig; } }
        public bool IgnoreGlobalPvsConfig { get; }

        private const string IGNORE_GLOBAL_PVSCONFIG = "IGNORE_GLOBAL_PVSCONFIG";
        /// <summary>
        /// The line must hold only the marker. Whitespace is allowed before the "//" and between
        /// "//" and the name, and the lookahead checks, without consuming it, that only whitespace
        /// follows.
        /// </summary>
        public const string RegexPattern = @"^\s*\/\/\s*" + IGNORE_GLOBAL_PVSCONFIG + @"(?=\s*$)";

        public IgnoreGlobalPvsConfigItem(bool ignore)
        {
            IgnoreGlobalPvsConfig = ignore;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as IgnoreGlobalPvsConfigItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // Equality depends only on the stored flag.
            return this.IgnoreGlobalPvsConfig == item.IgnoreGlobalPvsConfig;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string Dump()
        {
            // The written form has no space after "//", which the pattern accepts.
            var result = IgnoreGlobalPvsConfig ? "//" + IGNORE_GLOBAL_PVSCONFIG : "";
            return result;
        }
    }
}
