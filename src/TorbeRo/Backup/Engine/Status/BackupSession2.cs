namespace TorbeRo.Backup.Engine.Status
{
    public class BackupSession2
    {
    }
}
