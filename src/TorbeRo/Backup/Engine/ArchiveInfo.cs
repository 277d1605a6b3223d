namespace TorbeRo.Backup.Engine
{
    public class ArchiveInfo
    {
    }
}
