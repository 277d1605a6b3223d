namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A file or folder of a volume left out of a disk-image backup.
    /// </summary>
    public class FileExcludeRule
    {
    }
}
