/*
 * An event delegate taking a sender and plain EventArgs, with no extra data.
 */
using System;

namespace BelraVex.ObmeRix
{
	public delegate void OnClosePageEventHandler(object sender, EventArgs e);
}
