namespace TorbeRo.Backup.Engine
{
    public class VersionPathInfo
    {
    }
}
