using System;

namespace BelraVex.EVBENORStudio
{
    /// <summary>
    /// Declared in this namespace, so it hides System.Action for code here.
    /// </summary>
    public delegate void Action();
}
