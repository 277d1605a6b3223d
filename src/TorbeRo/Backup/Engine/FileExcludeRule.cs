namespace TorbeRo.Backup.Engine
{
    public class FileExcludeRule
    {
    }
}
