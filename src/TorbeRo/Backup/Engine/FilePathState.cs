namespace TorbeRo.Backup.Engine
{
    public class FilePathState
    {
    }
}
