/*
 * Two exported marker formats give editor highlights a border only: one for the main node and a
 * thinner, differently coloured one for secondary nodes. PVSHighlightTag selects them by their
 * Name strings, so those strings must match exactly.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace BelraVex.ObmeRix.CommonTypes
{
	[Export(typeof(EditorFormatDefinition))]
	[Name("MarkerFormatDefinition/PVSHighlightMainFormat")]
	[UserVisible(true)]
	public class PVSHighlightMainFormat : MarkerFormatDefinition
	{
		public PVSHighlightMainFormat()
		{
			Border = new Pen(new SolidColorBrush(Color.FromRgb(255, 128, 0)), 1);
			ForegroundCustomizable = null;
			ZOrder = 666;
		}
	}

	[Export(typeof(EditorFormatDefinition))]
	[Name("MarkerFormatDefinition/PVSHighlightSecondFormat")]
	[UserVisible(true)]
	public class PVSHighlightSecondFormat : MarkerFormatDefinition
	{
		public PVSHighlightSecondFormat()
		{
			// The pen width is 0.5, half the main format's width of 1, and the border colour
			// differs too.
			Border = new Pen(new SolidColorBrush(Color.FromRgb(255, 150, 60)), .5);
			ForegroundCustomizable = null;
			ZOrder = 666;
		}
	}
}
