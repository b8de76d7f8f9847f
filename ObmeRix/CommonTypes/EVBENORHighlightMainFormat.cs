using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// Editor marker style for the main highlighted node; the exported name must match the string
    /// EVBENORHighlightTag passes.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/EVBENORHighlightMainFormat")]
    [UserVisible(true)]
    public class EVBENORHighlightMainFormat : MarkerFormatDefinition
    {
        public EVBENORHighlightMainFormat()
        {
            // Orange border, 1.0 wide, with no foreground color, so only the outline marks the
            // text.
            Border = new Pen(new SolidColorBrush(Color.FromRgb(255, 128, 0)), 1.0);
            ForegroundCustomizable = null;
            ZOrder = 666;
        }
    }
}
