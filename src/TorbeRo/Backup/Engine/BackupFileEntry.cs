namespace TorbeRo.Backup.Engine
{
    public class BackupFileEntry : TorbeRo.Backup.Engine.Status.BackupVersionBase
    {
    }
}
