namespace TorbeRo.Backup.Engine
{
    public class FileVersionRecord
    {
    }
}
