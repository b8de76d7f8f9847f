/*
 * Singleton lookup of theme colors by component index. RescanColorTheme replaces the table with
 * colors from the plugin. Lookups fall back to blue for GridLink and to gray for any other index
 * missing from the table.
 */
using System.Collections;
using System.Drawing;

namespace BelraVex.ObmeRix
{
	public class ColorThemeManager
	{
		private Hashtable ColorSelectorTable = new Hashtable();

		public static ColorThemeManager Manager = new ColorThemeManager();

		private ColorThemeManager()
		{
		}

		public Color GetColorForComponent(EVBENORColorIndexes field, byte alpha)
		{
            // The stored or fallback color keeps its RGB values while its alpha is replaced by the
            // argument.
            return Color.FromArgb(alpha, GetColorForComponent(field).Value);
		}

        public Color? GetColorForComponent(EVBENORColorIndexes field)
		{
            var registedColor = ColorSelectorTable[field] as Color?;
		    if ( registedColor != null )
		        return registedColor;

		    if ( field == EVBENORColorIndexes.GridLink )
                return Color.Blue;

            return Color.Gray;
        }

        public Color ChangeBrightness( Color color, byte value )
        {
            int red = color.R + value;
            int green = color.G + value;
            int blue = color.B + value;

            // Each channel is raised by value and capped at 255, and alpha is kept. (250, 100, 0)
            // with 10 gives (255, 110, 10).
            red = red > 255 ? 255 : red;
            green = green > 255 ? 255 : green;
            blue = blue > 255 ? 255 : blue;

            return Color.FromArgb( color.A, red, green, blue );
		}

        public void RescanColorTheme( )
        {
            bool ColorsFound = false;
            ColorSelectorTable.Clear( );
            ColorSelectorTable = ProcessingEngine.PluginInstance.GetControlColors( out ColorsFound );
        }
    }
}
