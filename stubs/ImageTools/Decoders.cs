// Small replacement of the ImageTools library: the decoder registry and the GIF, PNG, JPEG and BMP
// decoders; each recognises its own header and lets SkiaSharp do the decoding.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ImageTools.IO
{
    public interface IImageDecoder
    {
        /// <summary>True when the first bytes of a file are this decoder's format.</summary>
        bool IsSupportedFileFormat(byte[] header);
        void Decode(ExtendedImage image, Stream stream);
    }

    /// <summary>The decoders ExtendedImage may use for pictures loaded from UriSource.</summary>
    public static class Decoders
    {
        private static readonly List<IImageDecoder> _decoders = new List<IImageDecoder>();

        public static void AddDecoder<TDecoder>() where TDecoder : IImageDecoder, new()
        {
            lock (_decoders)
            {
                if (!_decoders.Any(d => d is TDecoder)) _decoders.Add(new TDecoder());
            }
        }

        internal static IImageDecoder Find(byte[] header)
        {
            lock (_decoders)
            {
                return _decoders.FirstOrDefault(d => d.IsSupportedFileFormat(header));
            }
        }

        internal static bool StartsWith(byte[] header, params byte[] magic)
        {
            return header.Length >= magic.Length && header.Take(magic.Length).SequenceEqual(magic);
        }
    }
}

namespace ImageTools.IO.Gif
{
    public class GifDecoder : IImageDecoder
    {
        public bool IsSupportedFileFormat(byte[] header) { return Decoders.StartsWith(header, (byte)'G', (byte)'I', (byte)'F', (byte)'8'); }
        public void Decode(ExtendedImage image, Stream stream) { image.Load(stream); }
    }
}

namespace ImageTools.IO.Png
{
    public class PngDecoder : IImageDecoder
    {
        public bool IsSupportedFileFormat(byte[] header) { return Decoders.StartsWith(header, 0x89, (byte)'P', (byte)'N', (byte)'G'); }
        public void Decode(ExtendedImage image, Stream stream) { image.Load(stream); }
    }
}

namespace ImageTools.IO.Jpeg
{
    public class JpegDecoder : IImageDecoder
    {
        public bool IsSupportedFileFormat(byte[] header) { return Decoders.StartsWith(header, 0xFF, 0xD8); }
        public void Decode(ExtendedImage image, Stream stream) { image.Load(stream); }
    }
}

namespace ImageTools.IO.Bmp
{
    public class BmpDecoder : IImageDecoder
    {
        public bool IsSupportedFileFormat(byte[] header) { return Decoders.StartsWith(header, (byte)'B', (byte)'M'); }
        public void Decode(ExtendedImage image, Stream stream) { image.Load(stream); }
    }
}
