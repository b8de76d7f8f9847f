using System;
using System.Drawing;

namespace BelraVex.ObmeRix.Resources
{
    /// <summary>
    /// The application icon of the log loader (Package.ico, embedded in ElsaVel.exe).
    /// </summary>
    internal static class Package
    {
        private static Icon _icon;

        public static IntPtr Handle
        {
            get
            {
                if (_icon == null)
                {
                    using (var stream = typeof(Package).Assembly.GetManifestResourceStream("ElsaVel.Resources.Package.ico"))
                        _icon = new Icon(stream);
                }
                return _icon.Handle;
            }
        }
    }
}
