using System;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The account seen as a store of archives (bunches) and virtual machine backups: finds an
    /// archive, its repository and the stored settings. The lookups read the storage layout,
    /// which the storage design defines.
    /// </summary>
    public class BackupStoreProvider : AccountContext
    {
        public BackupStoreProvider(AccountContext account)
        {
            Account = account;
            Settings = new StoreSettings(this);
        }

        protected AccountContext Account { get; private set; }

        public StoreSettings Settings { get; private set; }

        public override BaseConnection GetConnection()
        {
            return Account.GetConnection();
        }

        public override HistoryDatabase GetDatabase()
        {
            return Account.GetDatabase();
        }

        public ArchiveInfo FindArchive(string bunchName)
        {
            throw new NotImplementedException();
        }

        public ArchiveRepository GetRepository()
        {
            throw new NotImplementedException();
        }

        public StoredVmInfo GetVmOwnerPath(string vmFilePath)
        {
            throw new NotImplementedException();
        }
    }
}
