/*
 * Holds the dependency cache root path from a config line with quotes stripped. The two explicit
 * interface methods overwrite the value in place, one by substituting placeholders and one by
 * resolving the path against a base directory. Dump emits the directive again.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	public class DependencyCachesRootItem : ConfigItemBase, IPathContainable, IProcessingResult, IPlaceholdersResolvable
	{
		public override ConfigItemType TypeItem => ConfigItemType.DependencyCachesRoot;
		private const string V_DEPENDENCY_CACHE_ROOT = "V_DEPENDENCY_CACHE_ROOT";
		public string DependencyCachesRoot { get; private set; }
		/// <summary>
		/// The lookbehind consumes the directive and its spaces, so the match is only the trimmed
		/// value: "//V_DEPENDENCY_CACHE_ROOT  C:\cache " yields "C:\cache". The |\S branch admits a
		/// one-character value.
		/// </summary>
		public const string RegexPattern = @"(?<=(^|\s*)\/\/V_DEPENDENCY_CACHE_ROOT\s+)((\S.*\S)|\S)(?=\s*$)";


		public DependencyCachesRootItem(string dependencyCachesRoot)
		{
			// Every double quote is removed, not only enclosing ones; a null argument throws.
			DependencyCachesRoot = dependencyCachesRoot.Replace("\"", "");
		}

		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			return false;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is DependencyCachesRootItem otherItem)) return false;

			return ReferenceEquals(this, obj)
				|| DependencyCachesRoot.Equals(otherItem.DependencyCachesRoot);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string Dump()
			=> $"//{V_DEPENDENCY_CACHE_ROOT} {DependencyCachesRoot}";

		void IPathContainable.ResolvePath(string rootDir)
		{
			DependencyCachesRoot = PathResolver.ResolvePath(rootDir, DependencyCachesRoot);
		}

		void IPlaceholdersResolvable.TryResolvePlaceholders(IPlaceholdersToValuesContainer placeholdersToValuesContainer)
		{
			DependencyCachesRoot = ProjectPropertiesResolver.TryResolvePlaceholders(this, DependencyCachesRoot, placeholdersToValuesContainer);

		}
	}
}
