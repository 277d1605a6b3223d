/*
 * Immutable key and size pair for one entry of a storage listing.
 */
namespace TorbeRo.Backup.Engine
{
    public class ListingEntry
    {
        public ListingEntry(string key, long size)
        {
            Key = key;
            Size = size;
        }

        public string Key { get; private set; }

        public long Size { get; private set; }
    }
}
