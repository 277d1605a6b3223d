namespace TorbeRo.Backup.Engine
{
    public class HybridBackupEngine
    {
    }
}
