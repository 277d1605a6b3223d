namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Limits a storage listing to keys that contain a text.
    /// </summary>
    public class ListingFilter
    {
        public ListingFilter(string contains)
        {
            Contains = contains;
        }

        public string Contains { get; private set; }
    }
}
