namespace TorbeRo.Backup.Engine
{
    public class BackupAction
    {
    }
}
