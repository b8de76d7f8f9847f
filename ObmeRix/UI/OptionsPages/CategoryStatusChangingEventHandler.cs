namespace BelraVex.ObmeRix.UI.OptionsPages
{
	/// <summary>
	/// An event delegate that passes CategoryStatusChangingEventArgs along with the sender.
	/// </summary>
	public delegate void CategoryStatusChangingEventHandler(object sender, CategoryStatusChangingEventArgs e);
}
