using System.Drawing;
using System.Drawing.Drawing2D;

namespace BelraVex.ObmeRix.Standalone
{
	static class IconHelper
    {
        public static Icon MakeIcon(Bitmap img)
        {
            return Icon.FromHandle(img.GetHicon());
        }

        private static Icon MakeIcon(Image img, int size, bool keepAspectRatio)
        {
            Bitmap square = new Bitmap(size, size); // create new bitmap
            Graphics g = Graphics.FromImage(square); // allow drawing to it

            int x, y, w, h; // dimensions for new image

            // Square images or stretching without keeping aspect ratio fill the whole square.
            if (!keepAspectRatio || img.Height == img.Width)
            {
                // just fill the square
                x = y = 0; // set x and y to 0
                w = h = size; // set width and height to size
            }
            else
            {
                // work out the aspect ratio
                float r = (float)img.Width / (float)img.Height;

                // work out dimensions
                if (r > 1)
                {
                    // landscape
                    w = size;
                    // The image is letterboxed and centred vertically: for size 32 and ratio 2, h
                    // = 16 and y = 8.
                    h = (int)(size / r);
                    x = 0;
                    y = (size - h) / 2;
                }
                else
                {
                    // portrait
                    w = (int)(size * r);
                    h = size;
                    y = 0;
                    // The image is pillarboxed and centred horizontally: for size 32 and ratio
                    // 0.5, w = 16 and x = 8.
                    x = (size - w) / 2;
                }
            }

            // make the image shrink nicely by using HighQualityBicubic mode
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(img, x, y, w, h); // draw image with specified dimensions
            g.Flush(); // make sure all drawing operations have completed

            return Icon.FromHandle(square.GetHicon()); // return from handle
        }
	}
}
