using System;
using System.IO;
using System.Linq;

namespace dratania.Models
{
    public static class Extension
    {
        public static byte[] ReadAsBytes(this Stream input)
        {
            // Copies in 16 KB chunks until Read returns 0, so streams of unknown length are read
            // fully.
            byte[] buffer = new byte[16384];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        public static string ReadAsStrig(this Stream input)
        {
            // Disposing the reader also closes the input stream.
            using (StreamReader sr = new StreamReader(input))
            {
                return sr.ReadToEnd();
            }
        }

        public static string UrlEncode(this string input)
        {
            return Uri.EscapeDataString(input);
        }

        public static string UrlDecode(this string input)
        {
            return Uri.UnescapeDataString(input);
        }

        public static Int32 ToInt32(this String input)
        {
            // Convert.ToInt32 returns 0 for null and throws on text that is not a whole number in
            // range.
            return Convert.ToInt32(input);
        }
    }
}
