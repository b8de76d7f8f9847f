using System;

namespace BelraVex.EVBENORStudio
{
    public delegate void OnOpenPageEventHandler(object sender, EventArgs e);
}
