using System.Drawing;

namespace BelraVex.ObmeRix
{
	public static class ColorExtensions
	{
		/// <summary>
		/// Apply RGB colors only, alpha chanel will be saved from c1
		/// </summary>
		public static Color MultipleRGB( this Color c1, Color c2 )
		{
			// Scales each channel by c2/255 and truncates, e.g. R 200 with 128 gives 200*128/255 =
			// 100.39, stored as 100.
			byte r = (byte)( c1.R * ( c2.R / ( float )255 ) );
			byte g = (byte)( c1.G * ( c2.G / ( float )255 ) );
			byte b = (byte)( c1.B * ( c2.B / ( float )255 ) );
			return Color.FromArgb( c1.A, r, g, b );
		}
	}
}
