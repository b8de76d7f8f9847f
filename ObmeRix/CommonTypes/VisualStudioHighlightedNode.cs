/*
 * Defines two editor marker formats exported through MEF, and a text marker tag that picks one of
 * them by name, so the main node gets a thicker border than the other nodes.
 */
using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// The editor finds this format by its Name string, which must match the one passed by
    /// EVBENORHighlightTag exactly.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/EVBENORHighlightMainFormat")]
    [UserVisible(true)]
    public class EVBENORHighlightMainFormat : MarkerFormatDefinition
    {
        public EVBENORHighlightMainFormat()
        {
            // Outlines the span with a one-pixel border, where the secondary format uses a
            // half-pixel one.
            this.Border = new Pen(new SolidColorBrush(Color.FromRgb(255, 128, 0)), 1);
            this.ForegroundCustomizable = null;
            this.ZOrder = 666;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/EVBENORHighlightSecondFormat")]
    [UserVisible(true)]
    public class EVBENORHighlightSecondFormat : MarkerFormatDefinition
    {
        public EVBENORHighlightSecondFormat()
        {
            this.Border = new Pen(new SolidColorBrush(Color.FromRgb(255, 150, 60)), 0.5);
            this.ForegroundCustomizable = null;
            // Has the same ZOrder as the main format, so ZOrder does not put either one above the
            // other.
            this.ZOrder = 666;
        }
    }

    public class EVBENORHighlightTag : TextMarkerTag
    {
        /// <summary>
        /// Passing true selects the one-pixel main format and false selects the thinner secondary
        /// format.
        /// </summary>
        public EVBENORHighlightTag(bool isMainNode)
            : base(isMainNode ? "MarkerFormatDefinition/EVBENORHighlightMainFormat" : "MarkerFormatDefinition/EVBENORHighlightSecondFormat")
        {

        }
    }
}
