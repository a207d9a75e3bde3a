// Stand-in for the Windows Phone 7.1 / Silverlight runtime (System.Windows.Media.Imaging): bitmaps hold real
// pixels (ARGB32 premultiplied, as Silverlight's WriteableBitmap.Pixels) decoded, resized and JPEG-encoded
// through SkiaSharp; an http(s) UriSource is downloaded on a worker thread and opened on the UI thread.
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    [Flags]
    public enum BitmapCreateOptions { None = 0, DelayCreation = 2, IgnoreImageCache = 8, BackgroundCreation = 16 }

    public sealed class DownloadProgressEventArgs : EventArgs
    {
        internal DownloadProgressEventArgs(int progress) { Progress = progress; }
        public int Progress { get; }
    }

    public abstract class BitmapSource : ImageSource
    {
        internal int[] pixels = new int[0];
        internal int width, height;

        protected BitmapSource() { }
        public int PixelWidth => width;
        public int PixelHeight => height;

        /// <summary>Decodes the stream's image into pixels.</summary>
        public virtual void SetSource(Stream streamSource)
        {
            if (streamSource == null) throw new ArgumentNullException(nameof(streamSource));
            Decode(streamSource);
        }

        internal void Decode(Stream s)
        {
            var ms = new MemoryStream();
            s.CopyTo(ms);
            using var bmp = SKBitmap.Decode(ms.ToArray());
            if (bmp == null) throw new ArgumentException("The stream holds no image that can be decoded.");
            SetFrom(bmp);
        }

        internal void SetFrom(SKBitmap bmp)
        {
            using var conv = new SKBitmap(new SKImageInfo(bmp.Width, bmp.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            using (var canvas = new SKCanvas(conv)) { canvas.Clear(SKColors.Transparent); canvas.DrawBitmap(bmp, 0, 0); }
            width = bmp.Width; height = bmp.Height;
            pixels = new int[width * height];
            Marshal.Copy(conv.GetPixels(), pixels, 0, pixels.Length);
        }

        /// <summary>The pixels as a SkiaSharp bitmap (BGRA premultiplied; on little-endian that is ARGB32 ints).</summary>
        internal SKBitmap ToSkia()
        {
            var bmp = new SKBitmap(new SKImageInfo(Math.Max(1, width), Math.Max(1, height), SKColorType.Bgra8888, SKAlphaType.Premul));
            if (pixels.Length > 0) Marshal.Copy(pixels, 0, bmp.GetPixels(), Math.Min(pixels.Length, bmp.Width * bmp.Height));
            return bmp;
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        static readonly HttpClient http = new HttpClient();
        Uri uriSource;

        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        public BitmapCreateOptions CreateOptions { get; set; } = BitmapCreateOptions.DelayCreation;
        public int DecodePixelWidth { get; set; }
        public int DecodePixelHeight { get; set; }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;

        /// <summary>A packaged file (relative URI) is opened at once; http(s) is downloaded on a worker thread.
        /// ImageOpened / ImageFailed are raised on the UI thread.</summary>
        public Uri UriSource
        {
            get => uriSource;
            set
            {
                uriSource = value;
                if (value == null) { width = height = 0; pixels = new int[0]; return; }
                if (value.IsAbsoluteUri && (value.Scheme == Uri.UriSchemeHttp || value.Scheme == Uri.UriSchemeHttps)) Download(value);
                else LoadPackaged(value);
            }
        }

        void LoadPackaged(Uri uri)
        {
            Exception error = null;
            try
            {
                using var s = Application.OpenResource(uri, null) ?? OpenFile(uri);
                if (s == null) error = new FileNotFoundException("No packaged image " + uri.OriginalString);
                else Decode(s);
            }
            catch (Exception ex) { error = ex; }
            Dispatcher.UIDispatcher.BeginInvoke(() => Finish(error));
        }

        static Stream OpenFile(Uri uri) => uri.IsAbsoluteUri && uri.IsFile && File.Exists(uri.LocalPath) ? File.OpenRead(uri.LocalPath) : null;

        void Download(Uri uri)
        {
            // counted for the host's idle wait until the result is queued; a download that outlives a reset of
            // the dispatcher (a new power-on) is dropped
            int session = Dispatcher.session;
            Interlocked.Increment(ref Dispatcher.backgroundWork);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                byte[] data = null; Exception error = null;
                try { data = http.GetByteArrayAsync(uri).GetAwaiter().GetResult(); }
                catch (Exception ex) { error = ex; }
                if (session != Dispatcher.session) return;
                Dispatcher.UIDispatcher.BeginInvoke(() =>
                {
                    if (uri != uriSource) return;
                    if (error == null)
                    {
                        try { Decode(new MemoryStream(data)); } catch (Exception ex) { error = ex; }
                    }
                    if (error == null) DownloadProgress?.Invoke(this, new DownloadProgressEventArgs(100));
                    Finish(error);
                });
                Interlocked.Decrement(ref Dispatcher.backgroundWork);
            });
        }

        void Finish(Exception error)
        {
            if (error == null) ImageOpened?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            else ImageFailed?.Invoke(this, new ExceptionRoutedEventArgs { ErrorException = error, OriginalSource = this });
        }

        public override void SetSource(Stream streamSource)
        {
            base.SetSource(streamSource);
            Dispatcher.UIDispatcher.BeginInvoke(() => Finish(null));
        }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            width = pixelWidth; height = pixelHeight;
            pixels = new int[Math.Max(0, pixelWidth * pixelHeight)];
        }

        public WriteableBitmap(BitmapSource source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            width = source.width; height = source.height;
            pixels = (int[])source.pixels.Clone();
        }

        /// <summary>Nothing is drawn here, so an element renders to a blank bitmap of its set size.</summary>
        public WriteableBitmap(UIElement element, Transform transform)
        {
            var fe = element as FrameworkElement;
            width = (int)(fe?.ActualWidth ?? 0); height = (int)(fe?.ActualHeight ?? 0);
            pixels = new int[width * height];
        }

        /// <summary>ARGB32 premultiplied, row by row.</summary>
        public int[] Pixels => pixels;

        public void Invalidate() { }

        /// <summary>Draws an Image element's picture (pixel size, without the element's own RenderTransform) through
        /// <paramref name="transform"/>; other elements draw nothing.</summary>
        public void Render(UIElement element, Transform transform)
        {
            if (!((element as Image)?.Source is BitmapSource source) || source.pixels.Length == 0 || pixels.Length == 0) return;
            var m = transform?.Value ?? System.Numerics.Matrix3x2.Identity;
            using var target = ToSkia();
            using var picture = source.ToSkia();
            using (var canvas = new SKCanvas(target))
            {
                canvas.SetMatrix(new SKMatrix(m.M11, m.M21, m.M31, m.M12, m.M22, m.M32, 0, 0, 1));
                canvas.DrawBitmap(picture, 0, 0);
            }
            Marshal.Copy(target.GetPixels(), pixels, 0, pixels.Length);
        }
    }

    /// <summary>The phone's JPEG helpers for WriteableBitmap.</summary>
    public static class Extensions
    {
        /// <summary>Scales the bitmap to <paramref name="targetWidth"/>×<paramref name="targetHeight"/> and writes it as JPEG.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using var src = bitmap.ToSkia();
            using var scaled = src.Resize(new SKImageInfo(Math.Max(1, targetWidth), Math.Max(1, targetHeight), SKColorType.Bgra8888, SKAlphaType.Premul), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)) ?? src.Copy();
            using var img = SKImage.FromBitmap(scaled);
            using var data = img.Encode(SKEncodedImageFormat.Jpeg, Math.Clamp(quality, 1, 100));
            data.SaveTo(targetStream);
        }

        /// <summary>Decodes a JPEG stream into the bitmap (its size becomes the image's).</summary>
        public static void LoadJpeg(this WriteableBitmap bitmap, Stream sourceStream) => bitmap.Decode(sourceStream);
    }
}
