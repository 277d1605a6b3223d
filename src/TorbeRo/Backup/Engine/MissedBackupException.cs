namespace TorbeRo.Backup.Engine
{
    public class MissedBackupException
    {
    }
}
