namespace TorbeRo.Backup.Engine
{
    public class FileVersion
    {
    }
}
