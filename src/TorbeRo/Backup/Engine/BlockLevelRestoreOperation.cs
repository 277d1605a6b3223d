namespace TorbeRo.Backup.Engine
{
    public class BlockLevelRestoreOperation
    {
    }
}
