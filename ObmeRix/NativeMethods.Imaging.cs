using System;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The Windows picture functions ImageHelper turns the menu icons into OLE pictures with.
    /// </summary>
    internal partial class NativeMethods
    {
        /// <summary>
        /// PICTDESC for a bitmap (picType PICTYPE_BITMAP).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct PictDescBitmap
        {
            internal int cbSizeOfStruct;
            internal int pictureType;
            internal IntPtr hBitmap;
            internal IntPtr hPalette;

            internal static PictDescBitmap Default => new PictDescBitmap
            {
                cbSizeOfStruct = Marshal.SizeOf(typeof(PictDescBitmap)),
                pictureType = 1
            };
        }

        /// <summary>
        /// BITMAPINFO with a single colour entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct BITMAPINFO
        {
            internal int biSize;
            internal int biWidth;
            internal int biHeight;
            internal short biPlanes;
            internal short biBitCount;
            internal int biCompression;
            internal int biSizeImage;
            internal int biXPelsPerMeter;
            internal int biYPelsPerMeter;
            internal int biClrUsed;
            internal int biClrImportant;
            internal uint bmiColors;

            internal static BITMAPINFO Default => new BITMAPINFO
            {
                biSize = 40,
                biPlanes = 1
            };
        }

        [DllImport("oleaut32.dll", PreserveSig = true)]
        internal static extern int OleCreatePictureIndirect(ref PictDescBitmap pictDesc, ref Guid riid, bool fOwn,
            [MarshalAs(UnmanagedType.IUnknown)] ref object ppvObj);

        [DllImport("gdi32.dll", SetLastError = true)]
        internal static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO pbmi, uint iUsage, ref IntPtr ppvBits,
            IntPtr hSection, uint dwOffset);

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        internal static extern void CopyMemory(IntPtr destination, IntPtr source, uint length);
    }

    /// <summary>
    /// RGBQUAD; DIB_PAL_INDICES are the colour-table kinds CreateDIBSection takes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RGBAQUAD
    {
        internal byte rgbBlue;
        internal byte rgbGreen;
        internal byte rgbRed;
        internal byte rgbReserved;

        internal enum DIB_PAL_INDICES : uint
        {
            DIB_RGB_COLORS = 0,
            DIB_PAL_COLORS = 1
        }
    }
}
