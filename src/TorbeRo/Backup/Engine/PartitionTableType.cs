/*
 * The two partition table kinds; MBR, as value zero, is the default.
 */
namespace TorbeRo.Backup.Engine
{
    public enum PartitionTableType
    {
        MBR,
        GPT
    }
}
