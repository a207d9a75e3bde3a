/*
 * Declares the contracts shared by the API worker classes. A worker holds a view-model callback
 * and a parse predicate, both taking an HttpWorkerResponse, and is started on a URL with an
 * adjustable timeout. The smaller interfaces add optional capabilities: a post body, a page count,
 * a keyed URL, paging by newest and earlier ids, a further id, upload bytes, and access to a
 * post's text and file data.
 */
using System;
using dratania.Models.NetWorker;
using System.IO.IsolatedStorage;
using dratania.Models;

namespace dratania.APIs
{
    public interface IAPIWorker
    {
        Action<HttpWorkerResponse> CallBackVM { get; set; }
        Func<HttpWorkerResponse, bool> CallBackDataParse { get; set; }

        void StartGetting(string url);
        void SetTimeOut(int timespan);
    }
    public interface IPostString_API
    {
        /// <summary>
        /// Write-only, so callers can set the form body but cannot read it back through this
        /// interface.
        /// </summary>
        string PostData { set; }
    }
    public interface ICountOfPage
    {
        string CountofPage { get; set; }
    }
    public interface IModify_API
    {
        string Key { get; set; }
        string KeyUrl { get; }
    }

    public interface ILast_Earlier_API
    {
        void Get_Last();
        void Get_Earlier();
        string LastID { get; set; }
        string EarlierID { get; set; }
        string LastUrl { get; }
        string EarlierUrl { get; }
        bool isLast { get; set; }
        bool isFirstTime { get; set; }
        void Rest_ILast_Earlier_API();
    }
    public interface IMoreInfo_API
    {
        string MoreID { get; set; }
        string MoreUrl { get; }
        void Get_More();
    }
    public enum Platform
    {
        SINA, TENCENT, NETEASE, SOHU
    }
    public interface IPostFile_API
    {
        byte[] FileBytes { get; set; }
    }
    public interface IGetPostContent
    {
        string GetWeiboRawTextContent();
        byte[] GetWeiboFileData();
    }
    
}
