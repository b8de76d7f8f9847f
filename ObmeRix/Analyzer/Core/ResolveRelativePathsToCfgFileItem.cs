/*
 * A value-less switch config item kept as one shared instance. Its regex recognizes a line holding
 * only the switch, Dump writes the switch back, and equality is by reference.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
	public class ResolveRelativePathsToCfgFileItem : ConfigItemBase
	{
		#region Singleton
		internal static readonly ResolveRelativePathsToCfgFileItem Instance = new ResolveRelativePathsToCfgFileItem();
		#endregion

		#region Implementation of ConfigItemBase
		public override ConfigItemType TypeItem
		{
			get { return ConfigItemType.ResolveRelativePaths; }
		}

		internal static readonly string LineStartInPvsConfig = SwitchLineStart + V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS;

		private const string V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS = "V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS";

		/// <summary>
		/// This matches only a whole line made of optional spaces, //, optional spaces, the switch
		/// name and trailing spaces. Any value after the name makes the match fail.
		/// </summary>
		internal const string RegexPattern = @"^\s*\/\/\s*" + V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS + @"(?=\s*$)";

		private ResolveRelativePathsToCfgFileItem() { } // singleton with no args

		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			return false;
		}

		public override bool Equals(object obj)
		{
			var item = obj as ResolveRelativePathsToCfgFileItem;

			if (item is null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return ReferenceEquals(this, item);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string Dump()
		{
			return LineStartInPvsConfig;
		}
		#endregion

		/// <summary>
		/// This is built once at type initialization, after LineStartInPvsConfig, because static
		/// initializers run in textual order. Its temp file path is random for each process.
		/// </summary>
		internal static readonly RawInfo RawInfoForCliArgument = new RawInfo(LineStartInPvsConfig, 1, System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName()));
	}
}
