namespace TorbeRo.Backup.Engine
{
    public class BlockLevelVersionItem
    {
    }
}
