namespace TorbeRo.Backup.Engine
{
    public class FileChecksumState
    {
    }
}
