namespace TorbeRo.Backup.Engine
{
    public class BackupFileInfo
    {
    }
}
