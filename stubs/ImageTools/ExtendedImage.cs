// Small replacement of the ImageTools library: ExtendedImage and its extension methods, with the
// decoding, resizing and sharpening handed to SkiaSharp.
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;
using ImageTools.IO;
using ImageTools.Utils;
using SkiaSharp;

namespace ImageTools
{
    /// <summary>A decoded picture (the first frame of a GIF), loaded by a decoder or from UriSource.</summary>
    public class ExtendedImage
    {
        /// <summary>The pixels, BGRA premultiplied; null until something is loaded.</summary>
        internal SKBitmap Bitmap { get; set; }

        public event DownloadProgressChangedEventHandler DownloadProgress;
        public event OpenReadCompletedEventHandler DownloadCompleted;

        private Uri _uriSource;
        /// <summary>Setting it downloads the picture, decodes it with the first registered decoder
        /// that knows its header, then raises DownloadCompleted on the UI thread.</summary>
        public Uri UriSource
        {
            get { return _uriSource; }
            set
            {
                _uriSource = value;
                if (value == null) return;
                var client = new WebClient();
                client.DownloadProgressChanged += (s, e) =>
                    Deployment.Current.Dispatcher.BeginInvoke(() => DownloadProgress?.Invoke(this, e));
                client.OpenReadCompleted += (s, e) =>
                {
                    if (e.Error == null && !e.Cancelled)
                    {
                        using (var data = new MemoryStream())
                        {
                            e.Result.CopyTo(data);
                            e.Result.Dispose();
                            IImageDecoder decoder = Decoders.Find(data.ToArray());
                            data.Position = 0;
                            if (decoder != null) decoder.Decode(this, data);
                        }
                    }
                    client.Dispose();
                    Deployment.Current.Dispatcher.BeginInvoke(() => DownloadCompleted?.Invoke(this, e));
                };
                client.OpenReadAsync(value);
            }
        }

        /// <summary>Replaces the pixels with the first frame decoded from the stream.</summary>
        internal void Load(Stream stream)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            data.Position = 0;
            using (var codec = SKCodec.Create(data))
            {
                if (codec == null) throw new ArgumentException("The stream holds no picture SkiaSharp can read.");
                var info = codec.Info.WithColorType(SKColorType.Bgra8888).WithAlphaType(SKAlphaType.Premul);
                var bitmap = new SKBitmap(info);
                var result = codec.GetPixels(info, bitmap.GetPixels());
                if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
                    throw new ArgumentException("SkiaSharp could not decode the picture: " + result);
                Bitmap = bitmap;
            }
        }
    }

    public static class ImageExtensions
    {
        /// <summary>The picture as a WriteableBitmap of the same size.</summary>
        public static WriteableBitmap ToBitmap(this ExtendedImage image)
        {
            return BitmapConverter.ToWriteableBitmap(image.Bitmap);
        }

        /// <summary>The picture drawn over the background colour, so transparent areas take it.</summary>
        public static WriteableBitmap ToBitmap(this ExtendedImage image, System.Windows.Media.Color background)
        {
            var src = image.Bitmap;
            using (var flat = new SKBitmap(new SKImageInfo(src.Width, src.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            using (var canvas = new SKCanvas(flat))
            {
                canvas.Clear(new SKColor(background.R, background.G, background.B, background.A));
                canvas.DrawBitmap(src, 0, 0);
                canvas.Flush();
                return BitmapConverter.ToWriteableBitmap(flat);
            }
        }
    }

    public static class ExtendedImageExtensions
    {
        /// <summary>A new image scaled to exactly width x height (bilinear).</summary>
        public static ExtendedImage Resample(this ExtendedImage source, int width, int height)
        {
            var dst = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));
            source.Bitmap.ScalePixels(dst, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));
            return new ExtendedImage { Bitmap = dst };
        }

        /// <summary>A new image passed through a 3x3 sharpening kernel.</summary>
        public static ExtendedImage Sharpen(this ExtendedImage source)
        {
            var src = source.Bitmap;
            var dst = new SKBitmap(new SKImageInfo(src.Width, src.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            float[] kernel = { 0, -1, 0, -1, 5, -1, 0, -1, 0 };
            // The kernel reads the picture through a clamping shader, so edges repeat the nearest pixel.
            using (var image = SKImage.FromBitmap(src))
            using (var shader = image.ToShader(SKShaderTileMode.Clamp, SKShaderTileMode.Clamp))
            using (var input = SKImageFilter.CreateShader(shader))
            using (var filter = SKImageFilter.CreateMatrixConvolution(new SKSizeI(3, 3), kernel, 1f, 0f,
                       new SKPointI(1, 1), SKShaderTileMode.Clamp, false, input))
            using (var paint = new SKPaint { ImageFilter = filter })
            using (var canvas = new SKCanvas(dst))
            {
                canvas.ClipRect(SKRect.Create(src.Width, src.Height));
                canvas.DrawPaint(paint);
                canvas.Flush();
            }
            return new ExtendedImage { Bitmap = dst };
        }
    }
}
