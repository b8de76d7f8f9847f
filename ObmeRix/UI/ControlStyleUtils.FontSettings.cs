using System.Drawing;

namespace BelraVex.ObmeRix.UI
{
    public static partial class ControlStyleUtils
    {
        /// <summary>
        /// What a window's font differs in from the system's message font; what is left unset is
        /// taken from it.
        /// </summary>
        public class FontSettings
        {
            public FontFamily Family { get; set; }
            public float Size { get; set; }
            public FontStyle Style { get; set; }
            public byte GDICharSet { get; set; } = 1;
            public GraphicsUnit Units { get; set; } = GraphicsUnit.Point;
        }

        public static Font CreateFont(FontSettings settings)
        {
            Font messageFont = SystemFonts.MessageBoxFont;
            return new Font(settings.Family ?? messageFont.FontFamily,
                settings.Size > 0 ? settings.Size : messageFont.SizeInPoints,
                settings.Style, settings.Units, settings.GDICharSet);
        }
    }
}
