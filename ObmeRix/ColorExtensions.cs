using System.Drawing;

namespace BelraVex.ObmeRix
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Component-wise multiplication (derived from https://docs.microsoft.com/en-us/windows/desktop/api/d2d1_1/nf-d2d1_1-id2d1devicecontext-createcolorcontext1, which, in turn, is used by https://en.wikipedia.org/wiki/Blend_modes#Multiply_and_Screen respectively)
        /// </summary>
        public static Color MultipleRGB(this Color c1, Color c2)
        {
            // Each channel is scaled by the other colour's fraction of 255, and alpha comes from
            // c1 only. For example, R 200 with 128 gives 200 × 128/255 ≈ 100.4, truncated to 100.
            return Color.FromArgb(
                c1.A,
                (byte)(c1.R * (c2.R / 255F)),
                (byte)(c1.G * (c2.G / 255F)),
                (byte)(c1.B * (c2.B / 255F)));
        }
    }
}
