/*
 * Extension helpers for streams, URL escaping, number parsing, building JSON fragments and
 * converting objects to JToken, plus one network call that fetches a short link. A second static
 * class turns an ImageTools image into a resized, sharpened WriteableBitmap. The helpers share no
 * state. The short-link call blocks its thread until the APIWorker callback delivers a response.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dratania.Models;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using dratania.APIs;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using ImageTools;
using ImageTools.IO.Gif;
using ImageTools.IO;
using ImageTools.IO.Jpeg;
using ImageTools.IO.Png;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Media.PhoneExtensions;
using ImageTools.IO.Bmp;
using dratania.Models.NetWorker;

namespace dratania.Models
{
    public static class Extension   // 功能相关扩展
    {
        /// <summary>
        /// Copies the stream into memory in 16 KB chunks until Read returns 0, so it also works
        /// when the length is unknown. An already exhausted stream gives an empty array.
        /// </summary>
        public static byte[] ReadAsBytes(this Stream input)
        {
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

        /// <summary>
        /// Disposing the StreamReader also disposes the input stream, so the stream cannot be used
        /// after this call.
        /// </summary>
        public static string ReadAsStrig(this Stream input)
        {
            using (StreamReader sr = new StreamReader(input))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Uri.EscapeDataString percent-encodes reserved characters, so "a b&amp;c" becomes
        /// "a%20b%26c".
        /// </summary>
        public static string UrlEncode(this string input)
        {
            return Uri.EscapeDataString(input);
        }

        public static string UrlDecode(this string input)
        {
            return Uri.UnescapeDataString(input);
        }

        /// <summary>
        /// Convert.ToInt32 returns 0 for null, throws FormatException for non-numeric text, and
        /// throws OverflowException outside the Int32 range.
        /// </summary>
        public static Int32 ToInt32(this String input)
        {
            return Convert.ToInt32(input);
        }

        public static string Decode(this string input)
        {
            return Account.Decode(input);
        }

        // Url Encode JToken
        public static string UrlEncode(JToken raw)
        {
            return Uri.EscapeDataString(raw.ToString());  
        }

        public static string AddMohao(string raw)
        {
            return raw + "\"";
        }

        // Json Extension Function
        public static string GetUserResponse(this JToken value)
        {
            // The trailing "}" closes an object that the caller has opened, so the result is only
            // valid JSON when appended to such a prefix. For example, {"id":1} yields `
            // "user":{"id":1}}`.
            return string.Concat(" \"user\":", value.ToString(), "}");
        }
        public static string GetRetweetedStatusResponse(this JToken value)
        {
            return string.Concat(" \"retweeted_status\":", value.ToString(), "}");
        }
        public static string GetStickyContent(this JToken value)
        {
            // A null token gives null rather than quoted text. For a string JValue, ToString
            // returns the bare text, so "abc" becomes "\"abc\"".
            if (value == null)
            {
                return null;
            }
            return "\"" + value.ToString() + "\"";
        }

        //   注意在 JToken 中  null 与  JSON类的null  是两个不同概念    
        public static JToken ToJtoken(this object raw)  // 将数据 object （xxx）  转成   需要的JSON 数据格式JToken
        {
            // The object is serialised to text and then parsed back, so new { a = 1 } becomes a
            // JObject with property a = 1. A null object becomes a JValue of JSON null, not C#
            // null.
            return JToken.Parse(JsonConvert.SerializeObject(raw));
        }

        // 其他sever服务扩展
        public static string GetShortLink(string rawLink)
        {
            // rawLink is escaped before it goes into the query string, so '&' or '?' inside the
            // link cannot split the query.
            string url = SystemInfo.ElnonixApiRoot_ShortLinkInfo + "?url=" + rawLink.UrlEncode() + "&weicoversion=9&subversion=1";  //c版本限制 actived信息  独立版本
            HttpWorkerRequest request = HttpWorkerRequest.CreateGetMethodRequest();
            HttpWorkerResponse response = null;
            // The event stays unset until the worker's completion callback stores the response and
            // calls Set. WaitOne then turns the asynchronous request into a synchronous return
            // value.
            System.Threading.ManualResetEvent done = new System.Threading.ManualResetEvent(false);
            APIWorker worker = new APIWorker(null, r => { response = r; done.Set(); }, r => false) { Request = request };
            worker.StartGetting(url);
            done.WaitOne();
            string getInfo =  System.Text.Encoding.UTF8.GetString(response.RawBytes);
            JObject jObject = JObject.Parse(getInfo);
            // A NoData state code from the service yields null. Otherwise the short URL is read
            // from short_link_info.short_url.
            if (new APIError().GetStateCode(jObject) == APIError.StateAPI.NoData)
            {
                return null;
            }
            return ((JValue)jObject["short_link_info"]["short_url"]).Value as string;

        }
    }

    static class MyExtension
    {
        public static WriteableBitmap MyBitmap(this ExtendedImage image, int maxWidth, int maxHeight)
        {
            // The image is resampled to the given bounds and then sharpened. Black is passed as
            // the colour argument when it is converted to a bitmap.
            ExtendedImage newImage = image.Resample(maxWidth, maxHeight)
                          .Sharpen();
            // Set the source:
            return new WriteableBitmap(newImage.ToBitmap(System.Windows.Media.Colors.Black));
        }
    }
}
