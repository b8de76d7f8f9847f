/*
 * Represents the V_SOLUTION_DIR_AS_DEPENDENCY_CACHE_SOURCE_TREE_ROOT marker as a boolean set once
 * through the constructor argument named disable, with the marker text as RuleCode. Dump writes
 * the bare marker only when the flag is true, and an empty string otherwise.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class SolutionDirAsDepCacheSourceTreeRootItem : ConfigItemBase
    {
        public const string SolutionDirAsDepCacheSourceTreeRootPattern = "//V_SOLUTION_DIR_AS_DEPENDENCY_CACHE_SOURCE_TREE_ROOT";
        public override ConfigItemType TypeItem { get { return ConfigItemType.SolutionDirAsDepCacheSourceTreeRoot; } }
        public bool SolutionDirAsDepCacheSourceTreeRoot { get; }

        public SolutionDirAsDepCacheSourceTreeRootItem(bool disable)
        {
            SolutionDirAsDepCacheSourceTreeRoot = disable;
            RuleCode = SolutionDirAsDepCacheSourceTreeRootPattern;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as SolutionDirAsDepCacheSourceTreeRootItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // Only the flag takes part in equality; RuleCode is the same for every instance.
            return this.SolutionDirAsDepCacheSourceTreeRoot == item.SolutionDirAsDepCacheSourceTreeRoot;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string Dump()
        {
            // The marker line carries no value, so a false flag leaves no trace in the written
            // config.
            if (!SolutionDirAsDepCacheSourceTreeRoot)
            {
                return "";
            }
            return SolutionDirAsDepCacheSourceTreeRootPattern;
        }
    }
}
