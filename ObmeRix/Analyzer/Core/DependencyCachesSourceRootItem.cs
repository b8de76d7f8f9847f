/*
 * Keeps the source-tree root used for dependency caches, read from a
 * "//V_DEPENDENCY_CACHE_SOURCE_ROOT <path>" line. The match is already trimmed, and the
 * constructor removes quotes from it. Path resolution and placeholder resolution each overwrite
 * the stored value through the private setter. Because each works on the current value, the order
 * in which callers run them shapes the final path that Dump writes and Equals compares.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class DependencyCachesSourceRootItem : ConfigItemBase, IPathContainable, IProcessingResult, IPlaceholdersResolvable
    {
        private const string V_DEPENDENCY_CACHE_SOURCE_ROOT = "V_DEPENDENCY_CACHE_SOURCE_ROOT";

        /// <summary>
        /// The lookbehind skips the name and the whitespace after it, and the lookahead stops
        /// before trailing whitespace. For example, "//V_DEPENDENCY_CACHE_SOURCE_ROOT  src " yields
        /// just "src", and a single character such as "." also matches.
        /// </summary>
        public const string RegexPattern = @"(?<=(^|\s*)\/\/" + V_DEPENDENCY_CACHE_SOURCE_ROOT + @"\s+)((\S.*\S)|\S)(?=\s*$)";

        public override ConfigItemType TypeItem { get { return ConfigItemType.DependencyCachesSourceRoot; } }

        public string DependencyCachesSourceRoot { get; private set; }

        public DependencyCachesSourceRootItem(string dependencyCachesSourceRoot)
        {
#pragma warning disable 618
            // Strips all double quotes anywhere in the text. Dump writes the result without
            // quotes, and the pattern still reads it back because inner spaces are allowed.
            DependencyCachesSourceRoot = dependencyCachesSourceRoot.Replace("\"", "");
#pragma warning restore
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as DependencyCachesSourceRootItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // Compares the current, possibly resolved, path ordinally and case-sensitively.
            return this.DependencyCachesSourceRoot.Equals(item.DependencyCachesSourceRoot);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string Dump()
        {
            return "//" + V_DEPENDENCY_CACHE_SOURCE_ROOT + " " + DependencyCachesSourceRoot;
        }

        void IPathContainable.ResolvePath(string rootDir)
        {
            // Replaces the stored path with PathResolver's result for rootDir.
            DependencyCachesSourceRoot = PathResolver.ResolvePath(rootDir, DependencyCachesSourceRoot);
        }

        void IPlaceholdersResolvable.TryResolvePlaceholders(IPlaceholdersToValuesContainer placeholdersToValuesContainer)
        {
            // Passes this item and the current path to the resolver and keeps whatever string it
            // returns.
            this.DependencyCachesSourceRoot = ProjectPropertiesResolver.TryResolvePlaceholders(this, DependencyCachesSourceRoot, placeholdersToValuesContainer);
        }
    }
}
