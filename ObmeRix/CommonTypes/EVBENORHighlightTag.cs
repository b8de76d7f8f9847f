/*
 * The tag's type string picks the main or secondary marker format, and it must equal the exported
 * format names exactly.
 */
using Microsoft.VisualStudio.Text.Tagging;

namespace BelraVex.ObmeRix.CommonTypes
{
    public class EVBENORHighlightTag : TextMarkerTag
    {
        public EVBENORHighlightTag(bool isMainNode)
            : base(isMainNode ? "MarkerFormatDefinition/EVBENORHighlightMainFormat" : "MarkerFormatDefinition/EVBENORHighlightSecondFormat") {}
    }
}
