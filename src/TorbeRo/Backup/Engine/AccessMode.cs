namespace TorbeRo.Backup.Engine
{
    public enum AccessMode
    {
        Normal = 0,
        Read = 1,
        Archive = 2,
        IgnoreBadBlocks = 4
    }
}
