namespace TorbeRo.Backup.Engine
{
    public enum PartitionTableType
    {
        GPT
    }
}
