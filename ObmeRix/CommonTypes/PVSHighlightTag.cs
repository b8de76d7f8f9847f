/*
 * A text marker tag whose format name picks the main or secondary highlight format, by exact Name
 * string.
 */
using Microsoft.VisualStudio.Text.Tagging;

namespace BelraVex.ObmeRix.CommonTypes
{
	public class PVSHighlightTag : TextMarkerTag
	{
		public PVSHighlightTag(bool isMainNode) : base(isMainNode ? "MarkerFormatDefinition/PVSHighlightMainFormat" : "MarkerFormatDefinition/PVSHighlightSecondFormat")
		{

		}
	}
}
