/*
 * Declares a handler type for category status changes, display-labelled category statuses, and
 * search modes.
 */
using System.ComponentModel;
namespace BelraVex.ObmeRix.UI.OptionsPages
{
	public delegate void CategoryStatusChangingEventHandler(object sender, CategoryStatusChangingEventArgs e);

	/// <summary>
	/// The statuses have explicit values from 0 to 3.
	/// </summary>
	public enum CategoryStatuses
	{
		[Description("Disabled")]
		Disable = 0,
		[Description("Show All")]
		Show = 1,
		[Description("Hide All")]
		Hide = 2,
		[Description("Custom")]
		Custom = 3,
	}

	public enum SearchMode
	{
		Instant, Delayed
	}
}
