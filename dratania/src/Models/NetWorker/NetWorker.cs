/*
 * Enumerations describing a request: its data format, its HTTP method, and the states a response
 * can be in.
 */
using Newtonsoft.Json.Linq;
using dratania.APIs;

namespace dratania.Models.NetWorker
{
    public enum DataFormat
    {
        Json,
        Xml
    }

    public enum Method
    {
        Get,
        Post
    }

    public enum ResponseStatus
    {
        None,
        Working,
        Completed,
        Error,
        TimeOut,
        Aborted
    }
    
}
