/*
 * Converts a GDI+ bitmap into an OLE picture object. Bitmaps flagged as having alpha are copied
 * into a new 32-bit DIB section so the alpha channel reaches the picture, while others go through
 * GetHbitmap. The nested locker holds the bitmap's pixels locked for as long as the copy needs
 * them and unlocks them on dispose.
 */
using System.Drawing.Imaging;
using System.Drawing;
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio;
using Image = System.Windows.Controls.Image;

namespace BelraVex.ObmeRix {
    public static class ImageHelper {
        public static stdole.StdPicture BitmapToStdPicture(Bitmap bitmap) {
            if (bitmap == null) {
                return null;
            }

            NativeMethods.PictDescBitmap pictDescBitmap = NativeMethods.PictDescBitmap.Default;
            pictDescBitmap.hBitmap = (bitmap.Flags & (int)ImageFlags.HasAlpha) != 0
                ? GetBitmapPtr(bitmap)
                : bitmap.GetHbitmap();

            var guidIPic = typeof(stdole.IPicture).GUID;
            object picture = null;
            // Passing true as the ownership flag hands the bitmap handle to the picture, which
            // frees it when released; a failing HRESULT becomes an exception.
            ErrorHandler.ThrowOnFailure(
                NativeMethods.OleCreatePictureIndirect(
                    ref pictDescBitmap,
                    ref guidIPic,
                    true,
                    ref picture));

            return picture as stdole.StdPicture;
        }

        private static IntPtr GetBitmapPtr(Bitmap bitmap) {
            using (var bitmapLocker = new BitmapLocker(bitmap)) {
                NativeMethods.BITMAPINFO bmpInfo = NativeMethods.BITMAPINFO.Default;
                bmpInfo.biWidth = bitmap.Width;
                bmpInfo.biHeight = bitmap.Height;
                bmpInfo.biBitCount = 32;
                bmpInfo.biCompression = 0;
                // Size covers every row, e.g. a 16x16 image locked as 32bpp ARGB has a stride of
                // 64, giving 16 * 64 = 1024 bytes.
                bmpInfo.biSizeImage = bitmap.Height * Math.Abs(bitmapLocker.BitmapData.Stride);
                // Negative value for biHeight, so that top-left is (0,0).

                if (bitmapLocker.BitmapData.Stride > 0) {
                    bmpInfo.biHeight *= -1;
                }

                IntPtr ppvBits = IntPtr.Zero;

                IntPtr hBmp = NativeMethods.CreateDIBSection(
                    IntPtr.Zero,
                    ref bmpInfo,
                    (uint)RGBAQUAD.DIB_PAL_INDICES.DIB_RGB_COLORS,
                    ref ppvBits,
                    IntPtr.Zero,
                    0);

                if (hBmp == IntPtr.Zero) {
                    Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                }

                // The whole pixel block is copied in one call, which works because 32-bit DIB rows
                // and the locked 32bpp ARGB rows have the same width in bytes; this runs inside
                // the using block, before the bits are unlocked.
                NativeMethods.CopyMemory(ppvBits, bitmapLocker.BitmapData.Scan0, (uint)bmpInfo.biSizeImage);

                return hBmp;
            }
        }

        private class BitmapLocker : DisposableObject {
            readonly Bitmap _bitmap;
            readonly BitmapData _bitmapData;

            public Bitmap Bitmap => _bitmap;
            public BitmapData BitmapData => _bitmapData;

            public BitmapLocker(Bitmap bitmap)
                : this(bitmap, ImageLockMode.ReadOnly) {}

            /// <summary>
            /// Locks the whole bitmap converted to 32bpp ARGB, while the rectangle overload below
            /// keeps the bitmap's own pixel format.
            /// </summary>
            public BitmapLocker(Bitmap bitmap, ImageLockMode mode) {
                if (bitmap == null) {
                    throw new ArgumentNullException("bitmap");
                }

                _bitmap = bitmap;
                var rect = new Rectangle(0, 0, _bitmap.Width, _bitmap.Height);
                _bitmapData = bitmap.LockBits(rect, mode, PixelFormat.Format32bppArgb);
            }

            public BitmapLocker(Bitmap bitmap, ImageLockMode mode, Rectangle rect) {
                if (bitmap == null) {
                    throw new ArgumentNullException("bitmap");
                }

                _bitmap = bitmap;
                _bitmapData = bitmap.LockBits(rect, mode, _bitmap.PixelFormat);
            }

            /// <summary>
            /// Releases the lock taken in the constructor; until it is released, the bitmap cannot
            /// be locked again.
            /// </summary>
            protected override void DisposeManagedResources() {
                _bitmap.UnlockBits(_bitmapData);
                base.DisposeManagedResources();
            }
        }
    }
}
