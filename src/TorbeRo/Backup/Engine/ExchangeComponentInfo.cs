namespace TorbeRo.Backup.Engine
{
    /// <summary>A component of the Exchange shadow-copy writer that a backup reports on.</summary>
    public abstract class ExchangeComponentInfo
    {
        protected ExchangeComponentInfo(string storageGroupName)
        {
            StorageGroupName = storageGroupName;
        }

        public string StorageGroupName { get; private set; }
    }
}
