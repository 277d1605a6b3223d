namespace TorbeRo.Backup.Engine.Utils
{
    public class BackupTargetInfo
    {
    }
}
