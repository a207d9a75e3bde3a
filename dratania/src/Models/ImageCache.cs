/*
 * Keeps one image as JPEG-encoded bytes with its pixel size and a name, and offers static helpers
 * that convert between BitmapImage, WriteableBitmap and byte arrays. The constructor encodes the
 * source once at the given quality, and Image decodes those bytes again on every read. The
 * size-limited encoder relies on ScaleBySize to choose both the output size and the JPEG quality.
 * Each converter catches its own exceptions and returns null, so callers must check for null
 * instead of catching.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using ImageTools;
using ImageTools.Utils;
using System.Windows.Resources;
using System.Windows.Interop;

namespace dratania.Models
{
    public class ImageCache:IDisposable
    {
        public ImageCache(ImageSource image,String name,int quality)
        {
            // The argument must be a BitmapImage; otherwise the cast yields null and reading
            // PixelWidth throws before any field is set.
            BitmapImage bit = image as BitmapImage;
            WidthImage = bit.PixelWidth;
            HeightImage = bit.PixelHeight;
            ImageName = name;
            // ImageByte is null when encoding fails, because BitmapImageToBytes returns null on
            // any exception; Image then also returns null.
            ImageByte = BitmapImageToBytes(bit,quality);
        }

        public BitmapImage Image
        {
            get
            {
                // A new BitmapImage is built from the bytes on each read, so two reads give two
                // distinct objects; null bytes make the MemoryStream constructor throw, which
                // BytesToBitmapImage turns into null.
                return BytesToBitmapImage(ImageByte);
            }
        }

        public byte[] ImageByte
        {
            get;
            private set;
        }

        public int WidthImage
        {
            get;
            private set;
        }

        public int HeightImage
        {
            get;
            private set;
        }

        public String ImageName
        {
            get;
            private set;
        }

        /// <summary>
        /// Only resets the fields; the object stays usable, and Image returns null afterwards
        /// because ImageByte is null.
        /// </summary>
        public void Dispose()
        {
            ImageByte = null;
            WidthImage = 0;
            HeightImage = 0;
            ImageName = String.Empty;
        }

        /// <summary>
        /// Encodes at the image's own pixel size with orientation 0; quality is passed straight to
        /// SaveJpeg as a 0 to 100 value.
        /// </summary>
        public static byte[] BitmapImageToBytes(BitmapImage image,int quality)
        {
            try
            {
                int width = image.PixelWidth;
                int height = image.PixelHeight;
                using (MemoryStream myMemoryStream = new MemoryStream())
                {
                    WriteableBitmap bitmap = new WriteableBitmap(image);
                    bitmap.SaveJpeg(myMemoryStream, width, height, 0, quality);
                    myMemoryStream.Seek(0, SeekOrigin.Begin);
                    return myMemoryStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                return null;
            }

        }
        /// <summary>
        /// Returns JPEG bytes downscaled to fit maxLength, at quality 100 when that alone meets
        /// the target, else with quality lowered to targetquality over the scaled size. Example:
        /// fullquality 200, scale 1, targetquality 150 gives q 75; a ratio above 1 is capped at 100.
        /// </summary>
        public static byte[] BitmapImageToBytes_WidthHeight(BitmapImage image, long fullquality, int targetquality,double maxLength)
        {
            double width = image.PixelWidth;
            double height = image.PixelHeight;
            double scale = 1;
            try
            {
                using (MemoryStream myMemoryStream = new MemoryStream())
                {
                    if (!ScaleBySize(width, height, maxLength, fullquality, targetquality, out scale))
                    {
                        double qu = Convert.ToDouble(targetquality) / (Convert.ToDouble(fullquality) * scale);
                        // Sizes are truncated toward zero; with 2000x1000 and scale 0.4 this gives
                        // 800x400.
                        int w = (int)(width * scale);
                        int h = (int)(height * scale);
                        // The cast truncates the percentage, so qu 0.756 gives q 75.
                        int q = (int)(qu * 100);
                        if (q > 100)
                        {
                            q = 100;
                        }
                        WriteableBitmap bitmap = new WriteableBitmap(image);
                        bitmap.SaveJpeg(myMemoryStream, w, h, 0, q);
                    }
                    else
                    {
                        // Quality already meets the target at this size, so only the dimensions
                        // change and the JPEG is written at full quality.
                        int w = (int)(width * scale);
                        int h = (int)(height * scale);
                        int q = 100;
                        WriteableBitmap bitmap = new WriteableBitmap(image);
                        bitmap.SaveJpeg(myMemoryStream, w, h, 0, q);
                    }
                    myMemoryStream.Seek(0, SeekOrigin.Begin);
                    return myMemoryStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// scale is the factor that fits the longer side into maxLength, or 1 when both sides
        /// already fit. Example: 2000x1000 with maxLength 800 gives scale 0.4. Returns whether
        /// fullquality*scale meets targetquality; with scale 1 that is just fullquality
        /// &lt;= targetquality.
        /// </summary>
        private static bool ScaleBySize(double fullwidth, double fullheight, double maxLength, long fullquality, int targetquality, out double scale)
        {
            scale = 1;
            if (fullwidth > maxLength || fullheight > maxLength)
            {
                double scaleWidth = maxLength / fullwidth;
                double scaleHeight = maxLength / fullheight;
                // The smaller ratio is kept so the longer side lands on maxLength and the shorter
                // stays below it; for 1000x3000 with maxLength 600, scaleWidth 0.6 and scaleHeight
                // 0.2 give 0.2.
                if (scaleHeight > scaleWidth)
                {
                    scale = scaleWidth;
                }
                else
                {
                    scale = scaleHeight;
                }
            }
            return fullquality * scale <= targetquality;
        }

        /// <summary>
        /// WriteableBitmap转成BitmapImage
        /// </summary>
        public static BitmapImage WriteableBitmap2BitmapImage(WriteableBitmap rawImage)
        {
            try
            {
                int width = rawImage.PixelWidth;
                int height = rawImage.PixelHeight;
                BitmapImage img = new BitmapImage();
                {
                    using (MemoryStream myMemoryStream = new MemoryStream())
                    {
                        // JPEG has no alpha channel, so any transparency in rawImage is lost in
                        // the returned image.
                        rawImage.SaveJpeg(myMemoryStream, width, height, 0, 100);
                        // SetSource reads the stream from its position, so it is rewound first;
                        // it reads it here, before the using block disposes it.
                        myMemoryStream.Seek(0, SeekOrigin.Begin);
                        img.SetSource(myMemoryStream);
                    }
                    return img;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Byte[]转成BitmapImage
        /// </summary>
        public static BitmapImage BytesToBitmapImage(byte[] bytes)
        {
            try
            {
                // A null array makes the MemoryStream constructor throw, and the catch below
                // returns null.
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    ms.Seek(0, SeekOrigin.Begin);
                    BitmapImage image = new BitmapImage();
                    image.SetSource(ms);
                    return image;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Chooses the decoder from url alone: a url containing ".gif" anywhere goes through the
        /// ImageTools GIF decoder, any other through BitmapImage; a null url throws in Contains and
        /// yields null.
        /// </summary>
        public static BitmapImage BytesToBitmapImage(byte[] bytes,string url)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    ms.Seek(0,SeekOrigin.Begin);
                    BitmapImage image = null;
                    // The match is case-sensitive, so a url ending ".GIF" takes the BitmapImage
                    // path.
                    if (!url.Contains(".gif"))
                    {
                        image = new BitmapImage();
                        image.SetSource(ms);
                    }
                    else
                    {
                        ExtendedImage ei = new ExtendedImage();
                        ImageTools.IO.Gif.GifDecoder decoder = new ImageTools.IO.Gif.GifDecoder();
                        decoder.Decode(ei, ms);
                        // The decoded GIF is re-encoded through WriteableBitmap2BitmapImage, which
                        // returns null on failure, so image can be null here without an exception.
                        image = WriteableBitmap2BitmapImage(ei.ToBitmap());
                    }
                    ms.Close();
                    ms.Dispose();
                    return image;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
