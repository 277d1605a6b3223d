namespace TorbeRo.Backup.Engine
{
    public class ListingFilter
    {
    }
}
