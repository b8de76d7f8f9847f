using System.Windows;

namespace BelraVex.ObmeRix.UI
{
    public static partial class ControlStyleUtils
    {
        /// <summary>
        /// Gives a WPF window the system's message font, as the WinForms dialogs have.
        /// </summary>
        public class WPFFontSettings
        {
            public void SetFontSettingsForWindow(Window window)
            {
                window.FontFamily = SystemFonts.MessageFontFamily;
                window.FontSize = SystemFonts.MessageFontSize;
            }
        }
    }
}
