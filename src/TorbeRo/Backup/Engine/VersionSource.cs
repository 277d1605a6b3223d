namespace TorbeRo.Backup.Engine
{
    public class VersionSource
    {
    }
}
