namespace TorbeRo.Backup.Engine
{
    /// <summary>The writer component of one Exchange storage group.</summary>
    public class StorageGroupComponentInfo : ExchangeComponentInfo
    {
        public StorageGroupComponentInfo(string storageGroupName)
            : base(storageGroupName)
        {
        }
    }
}
