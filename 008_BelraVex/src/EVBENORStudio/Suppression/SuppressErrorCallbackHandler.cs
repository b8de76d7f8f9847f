/*
 * Callback that takes a sender and suppression message error data and returns a bool.
 */
namespace BelraVex.ObmeRix.Suppression
{
	public delegate bool SuppressErrorCallbackHandler(object sender, SuppressMessageErrorEventArgs e);
}
