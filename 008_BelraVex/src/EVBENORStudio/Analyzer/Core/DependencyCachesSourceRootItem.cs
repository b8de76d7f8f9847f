/*
 * Stores the dependency cache source root path taken from a config line. The private setter is
 * reached only through the two explicit interface methods, which replace the value with a path
 * resolved against a root directory or with placeholders substituted. Dump rebuilds the directive
 * line from the current value.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	public class DependencyCachesSourceRootItem : ConfigItemBase, IPathContainable, IProcessingResult, IPlaceholdersResolvable
	{
		public override ConfigItemType TypeItem => ConfigItemType.DependencyCachesSourceRoot;

		public string DependencyCachesSourceRoot { get; private set; }
		/// <summary>
		/// Captures the text after the directive and at least one space, without trailing
		/// whitespace: "//V_DEPENDENCY_CACHE_SOURCE_ROOT src " gives "src".
		/// </summary>
		public const string RegexPattern = @"(?<=(^|\s*)\/\/V_DEPENDENCY_CACHE_SOURCE_ROOT\s+)((\S.*\S)|\S)(?=\s*$)";
		private const string V_DEPENDENCY_CACHE_SOURCE_ROOT = "V_DEPENDENCY_CACHE_SOURCE_ROOT";


		public DependencyCachesSourceRootItem(string dependencyCachesSourceRoot)
		{
			// All double quotes are dropped, so a quoted path is kept bare.
			DependencyCachesSourceRoot = dependencyCachesSourceRoot.Replace("\"", "");
		}

		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			return false;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is DependencyCachesSourceRootItem otherItem)) return false;

			return ReferenceEquals(this, obj)
				|| DependencyCachesSourceRoot.Equals(otherItem.DependencyCachesSourceRoot);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string Dump()
			=> $"//{V_DEPENDENCY_CACHE_SOURCE_ROOT} {DependencyCachesSourceRoot}";

		/// <summary>
		/// Each call overwrites the stored value, so whichever of the two resolutions runs second
		/// works on the output of the first.
		/// </summary>
		void IPathContainable.ResolvePath(string rootDir)
		{
			DependencyCachesSourceRoot = PathResolver.ResolvePath(rootDir, DependencyCachesSourceRoot);
		}

		void IPlaceholdersResolvable.TryResolvePlaceholders(IPlaceholdersToValuesContainer placeholdersToValuesContainer)
		{
			DependencyCachesSourceRoot = ProjectPropertiesResolver.TryResolvePlaceholders(this, DependencyCachesSourceRoot, placeholdersToValuesContainer);

		}
	}
}
