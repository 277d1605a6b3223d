namespace TorbeRo.Backup.Engine
{
    public class FileScanner
    {
    }
}
