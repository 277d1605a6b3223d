using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The settings stored with a store's backups (per disk group: compression, encryption).</summary>
    public class StoreSettings
    {
        public StoreSettings(BackupStoreProvider store)
        {
            Store = store;
        }

        protected BackupStoreProvider Store { get; private set; }

        public EncryptionSettings GetEncryptionSettings(int group, out CompressionAlgorithm compression)
        {
            throw new NotImplementedException();
        }
    }
}
