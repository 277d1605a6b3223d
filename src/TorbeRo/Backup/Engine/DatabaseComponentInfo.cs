/*
 * Adds a database name to the storage group name passed to the base class; both are fixed at
 * construction.
 */
namespace TorbeRo.Backup.Engine
{
    /// <summary>The writer component of one Exchange database.</summary>
    public class DatabaseComponentInfo : ExchangeComponentInfo
    {
        public DatabaseComponentInfo(string storageGroupName, string databaseName)
            : base(storageGroupName)
        {
            DatabaseName = databaseName;
        }

        public string DatabaseName { get; private set; }
    }
}
