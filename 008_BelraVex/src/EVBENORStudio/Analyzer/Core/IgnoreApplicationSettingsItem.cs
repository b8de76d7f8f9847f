/*
 * Models the directive that switches global settings off or on. ON or OFF is parsed into a bool,
 * and Dump writes the bool back in the same form.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
	public class IgnoreApplicationSettingsItem : ConfigItemBase
	{
		public override ConfigItemType TypeItem => ConfigItemType.IgnoreApplicationSettings;
		public bool IgnoreState;
		private const string OFF = "OFF";
		private const string ON = "ON";
		private const string V_IGNORE_GLOBAL_SETTINGS = "V_IGNORE_GLOBAL_SETTINGS";
		/// <summary>
		/// Built only from constants, so the group named "ignore" captures exactly ON or OFF at the
		/// end of the line; lowercase "on" does not match.
		/// </summary>
		public static string IgnoreApplicationSettingsPattern = @".*//V_IGNORE_GLOBAL_SETTINGS\s+\b(?<" + IgnoreStateName + @">" + OFF + "|" + ON + @")\s*$";
		public const string IgnoreStateName = "ignore";

		public IgnoreApplicationSettingsItem(bool ignoreState)
		{
			IgnoreState = ignoreState;
			RuleCode = V_IGNORE_GLOBAL_SETTINGS;
		}

		public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
		{
			return false;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is IgnoreApplicationSettingsItem otherItem)) return false;

			return ReferenceEquals(this, obj)
				|| IgnoreState == otherItem.IgnoreState;
		}

		public override int GetHashCode() => typeof(IgnoreApplicationSettingsItem).GetHashCode();

		public override string Dump()
		{
			// true is written as ON and false as OFF, which the pattern above reads back.
			return "//" + V_IGNORE_GLOBAL_SETTINGS + " " + (IgnoreState ? ON : OFF);
		}
	}
}
