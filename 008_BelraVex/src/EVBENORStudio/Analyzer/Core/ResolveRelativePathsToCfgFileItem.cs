/*
 * Represents a directive that is only a flag and carries no value. It is kept as one shared
 * instance made through the private constructor, together with a prebuilt RawInfo holding the
 * directive text.
 */
using System.IO;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class ResolveRelativePathsToCfgFileItem : ConfigItemBase
    {
        internal static readonly string LineStartInEvbenorConfig = "//V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS";
        private const string V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS = "V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS";
        /// <summary>
        /// Matches only when the directive stands alone on its line. Spaces are allowed after //,
        /// and any trailing value defeats the match.
        /// </summary>
        internal const string RegexPattern = @"^\s*\/\/\s*V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS(?=\s*$)";
        internal static readonly ResolveRelativePathsToCfgFileItem Instance = new ResolveRelativePathsToCfgFileItem();


        /// <summary>
        /// Path.GetRandomFileName only produces a name and creates no file; the path is fixed once,
        /// when the type initializes.
        /// </summary>
        internal static readonly RawInfo RawInfoForCliArgument 
            = new RawInfo(LineStartInEvbenorConfig, 1, Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

        public override ConfigItemType TypeItem =>  ConfigItemType.ResolveRelativePaths;

        private ResolveRelativePathsToCfgFileItem()
        { /* For use via Instance only. */ }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            return obj is ResolveRelativePathsToCfgFileItem otherItem && ReferenceEquals(this, otherItem);
        }

        public override int GetHashCode() => base.GetHashCode();

        public override string Dump() => LineStartInEvbenorConfig;
    }
}
