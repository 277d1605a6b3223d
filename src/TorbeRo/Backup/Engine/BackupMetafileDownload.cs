namespace TorbeRo.Backup.Engine
{
    public class BackupMetafileDownload
    {
    }
}
