/*
 * Names the extra working-mode verbs as string constants, and All gathers them by reflection.
 */
using System.Linq;
using System.Reflection;

namespace BelraVex.ObmeRix
{
	static class AdditionalWorkingModesArgumentNames
	{
		public const string Credentials = "credentials";

		public const string Suppression = "suppression";

		/// <summary>
		/// Only public const string fields pass the filter, so any new constant added here joins
		/// All.
		/// </summary>
		public static string[] All { get; } = typeof(AdditionalWorkingModesArgumentNames)
			.GetFields()
			.Where(field =>
				field.IsLiteral
				&& !field.IsInitOnly
			)
			.Select(field =>
				field.GetValue(null)
			)
			.OfType<string>()
			.ToArray();
	}
}
