/*
 * Four category states, each with a Description attribute holding its display text.
 */
using System.ComponentModel;

namespace BelraVex.ObmeRix.UI.OptionsPages
{
	public enum CategoryStatuses
	{
		[Description("Disabled")]
		Disable,
		[Description("Show All")]
		Show,
		[Description("Hide All")]
		Hide,
		[Description("Custom")]
		Custom
	}
}
