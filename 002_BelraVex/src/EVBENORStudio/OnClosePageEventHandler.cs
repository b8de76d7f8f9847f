using System;

namespace BelraVex.EVBENORStudio
{
    public delegate void OnClosePageEventHandler(object sender, EventArgs e);
}
