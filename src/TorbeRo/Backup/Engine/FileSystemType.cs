namespace TorbeRo.Backup.Engine
{
    public enum FileSystemType
    {
        NTFS
    }
}
