namespace TorbeRo.Backup.Engine
{
    public class ListingEntry
    {
    }
}
