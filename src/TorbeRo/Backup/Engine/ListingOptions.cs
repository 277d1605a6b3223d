/*
 * Holds a delimiter string and a SearchType for a listing; the constructor sets both and nothing
 * checks them.
 */
namespace TorbeRo.Backup.Engine
{
    public class ListingOptions
    {
        public ListingOptions(string delimiter, SearchType searchType)
        {
            Delimiter = delimiter;
            SearchType = searchType;
        }

        public string Delimiter { get; private set; }

        public SearchType SearchType { get; private set; }
    }
}
