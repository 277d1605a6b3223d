namespace TorbeRo.Backup.Engine
{
    public class FileBackupStream
    {
    }
}
