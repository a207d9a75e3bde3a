/*
 * Holds one name and value pair of plain strings, with no checks on either.
 */
namespace dratania.Models.NetWorker
{
    public class HttpParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

}
