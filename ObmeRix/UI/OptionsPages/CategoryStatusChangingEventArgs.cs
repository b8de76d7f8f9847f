using System.ComponentModel;

namespace BelraVex.ObmeRix.UI.OptionsPages
{
	/// <summary>
	/// A group of diagnostics on a detectable-errors page is about to change its status; setting
	/// Cancel keeps the old one.
	/// </summary>
	public class CategoryStatusChangingEventArgs : CancelEventArgs
	{
		public CategoryStatusChangingEventArgs(string category, CategoryStatuses oldStatus, CategoryStatuses newStatus)
		{
			Category = category;
			OldStatus = oldStatus;
			NewStatus = newStatus;
		}

		public string Category { get; }

		public CategoryStatuses OldStatus { get; }

		public CategoryStatuses NewStatus { get; }
	}
}
