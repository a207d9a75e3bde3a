/*
 * Lists network connection kinds, with NULL and None as separate values.
 */
using System.Net.NetworkInformation;

namespace dratania.Models.NetWorker
{
    /// <summary>
    /// 网络连接状态
    /// </summary>
    public enum NetWorkType
    {
        NULL,
        Wifi, Mobile, USB,
        Other,
        None
    }

}
