/*
 * Maps a dependency-cache tracking-mode line to a DependencyCacheTrackingMode value and back. The
 * pattern's named group admits three mode names, and the constructor converts the chosen name with
 * Enum.Parse. Dump writes the mode in the same "//V_DEPENDENCY_CACHE_TRACKING_MODE <mode>" form
 * that the pattern reads.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class CacheStateKeepModeItem : ConfigItemBase
    {
        private const string V_DEPENDENCY_CACHE_TRACKING_MODE = "V_DEPENDENCY_CACHE_TRACKING_MODE";
        public const string groupName = "CSKMgroup";
        public DependencyCacheTrackingMode CacheStateKeepMode;

        /// <summary>
        /// Any text may come before the "//", and the mode must be the last word on the line.
        /// Matching is case-sensitive, so "disabled" is not accepted.
        /// </summary>
        public static readonly string CacheStateKeepModePattern = @".*//" + V_DEPENDENCY_CACHE_TRACKING_MODE + @"\s+\b(?<" + groupName + @">ModifiedFilesOnly|ModifiedAndWarningsContainingFiles|Disabled)\s*$";

        public override ConfigItemType TypeItem { get { return ConfigItemType.CacheStateKeepMode; } }

        public CacheStateKeepModeItem(string mode)
        {
            // Enum.Parse here is case-sensitive and throws ArgumentException for a name that is
            // not a member of the enum.
            CacheStateKeepMode = (DependencyCacheTrackingMode)Enum.Parse(typeof(DependencyCacheTrackingMode), mode);
            RuleCode = CacheStateKeepModePattern;
        }

        public override bool Equals(object obj)
        {
            var item = obj as CacheStateKeepModeItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            return this.CacheStateKeepMode == item.CacheStateKeepMode;
        }

        public override int GetHashCode()
        {
            // Every instance shares one hash code, which stays consistent with Equals because
            // equal items always hash alike.
            return typeof(CacheStateKeepModeItem).GetHashCode();
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override string Dump()
        {
            return string.Format("//{0} {1}", V_DEPENDENCY_CACHE_TRACKING_MODE, CacheStateKeepMode);
        }
    }
}
