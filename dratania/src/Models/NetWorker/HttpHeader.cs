/*
 * A plain name and value pair for one HTTP header.
 */
namespace dratania.Models.NetWorker
{
    public class HttpHeader
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
