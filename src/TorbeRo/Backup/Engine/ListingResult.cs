namespace TorbeRo.Backup.Engine
{
    public class ListingResult
    {
    }
}
