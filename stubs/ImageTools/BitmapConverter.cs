// Small replacement of the ImageTools library: ImageTools.Utils, the copy of SkiaSharp pixels into a
// Silverlight WriteableBitmap.
using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace ImageTools.Utils
{
    public static class BitmapConverter
    {
        /// <summary>A WriteableBitmap of the bitmap's size whose Pixels are its pixels as premultiplied ARGB32.</summary>
        public static WriteableBitmap ToWriteableBitmap(SKBitmap bitmap)
        {
            SKBitmap bgra = bitmap;
            if (bitmap.ColorType != SKColorType.Bgra8888 || bitmap.AlphaType != SKAlphaType.Premul
                || bitmap.RowBytes != bitmap.Width * 4)
            {
                bgra = new SKBitmap(new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
                bitmap.CopyTo(bgra, SKColorType.Bgra8888);
            }
            var wb = new WriteableBitmap(bitmap.Width, bitmap.Height);
            // Little-endian BGRA bytes read as one int are 0xAARRGGBB, Silverlight's pixel layout.
            MemoryMarshal.Cast<byte, int>(bgra.GetPixelSpan()).CopyTo(wb.Pixels);
            if (!ReferenceEquals(bgra, bitmap)) bgra.Dispose();
            wb.Invalidate();
            return wb;
        }
    }
}
