/*
 * Wraps the V_SOLUTION_DIR_AS_SOURCE_TREE_ROOT marker as a read-only boolean taken from the
 * constructor argument named disable. Dump emits the marker for true and nothing for false.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class SolutionDirAsSourceTreeRootItem : ConfigItemBase
    {
        public const string SolutionDirAsSourceTreeRootPattern = "//V_SOLUTION_DIR_AS_SOURCE_TREE_ROOT";
        public override ConfigItemType TypeItem { get { return ConfigItemType.SolutionDirAsSourceTreeRoot; } }
        public bool SolutionDirAsSourceTreeRoot { get; }

        public SolutionDirAsSourceTreeRootItem(bool disable)
        {
            SolutionDirAsSourceTreeRoot = disable;
            RuleCode = SolutionDirAsSourceTreeRootPattern;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as SolutionDirAsSourceTreeRootItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // Two items are equal when their flags match.
            return this.SolutionDirAsSourceTreeRoot == item.SolutionDirAsSourceTreeRoot;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string Dump()
        {
            // An empty string stands for false, since the marker has no value to express it.
            if (!SolutionDirAsSourceTreeRoot)
            {
                return "";
            }
            return SolutionDirAsSourceTreeRootPattern;
        }
    }
}
