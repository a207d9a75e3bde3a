/*
 * Holds the HttpWebRequest of a network call so the caller can cancel it later through Abort.
 * Abort does nothing while no request has been set, for example after the parameterless
 * constructor, so it can be called before the request exists.
 */
using System.Net;

namespace dratania.Models.NetWorker
{
    public class HttpWorkerRequestAsyncHandle
    {
        /// <summary>
        /// requset for the network browse.
        /// </summary>
        public HttpWebRequest WebRequest;

       /// <summary>
        /// initial instance.
        /// </summary>
        public HttpWorkerRequestAsyncHandle()
        {
            
        }

       /// <summary>
        /// initial instance with the request.
       /// </summary>
       /// <param name="webRequest"></param>
        public HttpWorkerRequestAsyncHandle(HttpWebRequest webRequest)
        {
            this.WebRequest = webRequest;
        }

       /// <summary>
        /// abort the network async.
       /// </summary>
        public void Abort()
        {
            if (this.WebRequest != null)
            {
                this.WebRequest.Abort();
            }
        }
    }
}
