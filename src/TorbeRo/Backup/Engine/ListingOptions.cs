namespace TorbeRo.Backup.Engine
{
    public class ListingOptions
    {
    }
}
