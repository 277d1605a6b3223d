namespace TorbeRo.Backup.Engine.Utils
{
    public class BackupTargetInfo
    {
    }

    public class BackupType
    {
    }

    public class EventArgs<T> : System.EventArgs
    {
    }

    public class BackupMetadataFile
    {
    }
}
