/*
 * Wraps the V_DISABLE_SUPPRESS_FILE_SORTING marker as a read-only boolean set once in the
 * constructor. Dump turns true back into the bare marker line and false into an empty string, so
 * only a set flag survives a write.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class DisableSuppressFileSortingItem : ConfigItemBase
    {
        public const string DisableSuppressFileSortingPattern = "//V_DISABLE_SUPPRESS_FILE_SORTING";
        public override ConfigItemType TypeItem { get { return ConfigItemType.DisableSuppressFileSorting; } }
        public bool DisableSuppressFileSorting { get; }

        public DisableSuppressFileSortingItem(bool disable)
        {
            DisableSuppressFileSorting = disable;
            RuleCode = DisableSuppressFileSortingPattern;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as DisableSuppressFileSortingItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // Two items are equal exactly when their flags match.
            return this.DisableSuppressFileSorting == item.DisableSuppressFileSorting;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string Dump()
        {
            // The marker line carries no value, so false is expressed by writing nothing at all.
            if (!DisableSuppressFileSorting)
            {
                return "";
            }
            return DisableSuppressFileSortingPattern;
        }
    }
}
