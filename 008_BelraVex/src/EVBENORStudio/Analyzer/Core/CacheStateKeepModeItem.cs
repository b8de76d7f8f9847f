/*
 * Represents the dependency cache tracking mode directive. The pattern pulls the mode name out of
 * a config line, the constructor turns that name into the enum value, and Dump writes the same
 * directive back.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	public class CacheStateKeepModeItem : ConfigItemBase
	{
		public DependencyCacheTrackingMode CacheStateKeepMode;
		private const string V_DEPENDENCY_CACHE_TRACKING_MODE = "V_DEPENDENCY_CACHE_TRACKING_MODE";

		/// <summary>
		/// For "//V_DEPENDENCY_CACHE_TRACKING_MODE Disabled" the CSKMgroup group holds "Disabled";
		/// text after the mode name defeats the match.
		/// </summary>
		public static readonly string CacheStateKeepModePattern
			= @".*//V_DEPENDENCY_CACHE_TRACKING_MODE\s+\b(?<CSKMgroup>ModifiedFilesOnly|ModifiedAndWarningsContainingFiles|Disabled)\s*$";
		public const string groupName = "CSKMgroup";

		public override ConfigItemType TypeItem => ConfigItemType.CacheStateKeepMode;

		public CacheStateKeepModeItem(string mode)
		{
			// Enum.Parse is case-sensitive here and throws for any name that is not a
			// DependencyCacheTrackingMode member.
			CacheStateKeepMode
				= (DependencyCacheTrackingMode) Enum.Parse(typeof(DependencyCacheTrackingMode), mode);
			RuleCode = CacheStateKeepModePattern;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is CacheStateKeepModeItem otherItem)) return false;

			return ReferenceEquals(this, obj)
				|| CacheStateKeepMode == otherItem.CacheStateKeepMode;
		}

		public override int GetHashCode() => typeof(CacheStateKeepModeItem).GetHashCode();

		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			return false;
		}

		public override string Dump()
			=> $"//{V_DEPENDENCY_CACHE_TRACKING_MODE} {CacheStateKeepMode}";
	}
}
