namespace TorbeRo.Backup.Engine
{
    public class BlockLevelDownload
    {
    }
}
