namespace BelraVex.ObmeRix.Suppression
{
	/// <summary>
	/// A callback taking a sender and SuppressMessageErrorEventArgs and returning a bool to the
	/// caller.
	/// </summary>
	public delegate bool SuppressErrorCallbackHandler(object sender, SuppressMessageErrorEventArgs e);
}
