/*
 * Handler type for page open events, taking a sender and plain EventArgs with no extra data.
 */
using System;

namespace BelraVex.ObmeRix
{
    public delegate void OnOpenPageEventHandler(object sender, EventArgs e);
}
