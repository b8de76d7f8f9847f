using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// Marker style for secondary highlighted nodes; the exported name must match the string
    /// EVBENORHighlightTag uses.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/EVBENORHighlightSecondFormat")]
    [UserVisible(true)]
    public class EVBENORHighlightSecondFormat : MarkerFormatDefinition
    {
        public EVBENORHighlightSecondFormat()
        {
            // Lighter orange border, 0.5 wide, half the main style's width, so secondary nodes
            // look weaker.
            Border = new Pen(new SolidColorBrush(Color.FromRgb(255, 150, 60)), 0.5);
            ForegroundCustomizable = null;
            ZOrder = 666;
        }
    }
}
