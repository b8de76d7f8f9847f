/*
 * Stores a dependency-cache root path taken from a config line, and lets later steps rewrite it in
 * place. The regex uses a lookbehind and a lookahead, so the match itself is the trimmed path, and
 * the constructor strips quotes from it. The IPathContainable and IPlaceholdersResolvable
 * implementations each replace the stored path with a resolved one. Equals and Dump therefore see
 * whatever value was set last.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class DependencyCachesRootItem : ConfigItemBase, IPathContainable, IProcessingResult, IPlaceholdersResolvable
    {
        private const string V_DEPENDENCY_CACHE_ROOT = "V_DEPENDENCY_CACHE_ROOT";

        /// <summary>
        /// For example, for //V_DEPENDENCY_CACHE_ROOT "D:\cache dir" followed by spaces, the match
        /// is "D:\cache dir" with its quotes. A match starts and ends on non-whitespace and may
        /// contain inner spaces.
        /// </summary>
        public const string RegexPattern = @"(?<=(^|\s*)\/\/" + V_DEPENDENCY_CACHE_ROOT + @"\s+)((\S.*\S)|\S)(?=\s*$)";

        public override ConfigItemType TypeItem { get { return ConfigItemType.DependencyCachesRoot; } }

        public string DependencyCachesRoot { get; private set; }

        public DependencyCachesRootItem(string dependencyCachesRoot)
        {
#pragma warning disable 618
            // Removes every double quote, not only the outer ones, so the example above becomes
            // D:\cache dir. A null argument throws NullReferenceException.
            DependencyCachesRoot = dependencyCachesRoot.Replace("\"", "");
#pragma warning restore
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as DependencyCachesRootItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // An ordinal, case-sensitive comparison of the current path, taken after any
            // resolution.
            return this.DependencyCachesRoot.Equals(item.DependencyCachesRoot);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string Dump()
        {
            return "//" + V_DEPENDENCY_CACHE_ROOT + " " + DependencyCachesRoot;
        }

        void IPathContainable.ResolvePath(string rootDir)
        {
            // Works on the current value, so it sees whatever placeholder resolution has already
            // written, and placeholder resolution likewise sees its result.
            DependencyCachesRoot = PathResolver.ResolvePath(rootDir, DependencyCachesRoot);
        }

        void IPlaceholdersResolvable.TryResolvePlaceholders(IPlaceholdersToValuesContainer placeholdersToValuesContainer)
        {
            this.DependencyCachesRoot = ProjectPropertiesResolver.TryResolvePlaceholders(this, DependencyCachesRoot, placeholdersToValuesContainer);
        }
    }
}
