namespace TorbeRo.Backup.Engine
{
    public class BackupActionPre
    {
    }
}
