namespace TorbeRo.Backup.Engine
{
    public class ArchiveFileIndex
    {
    }
}
