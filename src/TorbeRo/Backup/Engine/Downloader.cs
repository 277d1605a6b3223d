using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Restores one disk group of a stored virtual machine: each stored file to its local
    /// location, decrypted with the given settings. Reading stored files belongs to the storage design.
    /// </summary>
    public class Downloader : BackupItem
    {
        public Downloader(PlanStatus status, AccountContext store, EncryptionSettings encryption, string vmDir, int group,
            List<Tuple<VimVmFile, string>> files, BackupVersion version)
        {
            PlanStatus = status;
            Store = store;
            Encryption = encryption;
            VmDir = vmDir;
            Group = group;
            Files = files;
            Version = version;
            Name = vmDir;
        }

        protected PlanStatus PlanStatus { get; private set; }

        protected AccountContext Store { get; private set; }

        protected EncryptionSettings Encryption { get; private set; }

        protected string VmDir { get; private set; }

        protected int Group { get; private set; }

        protected List<Tuple<VimVmFile, string>> Files { get; private set; }

        protected BackupVersion Version { get; private set; }

        public override void Execute()
        {
            throw new NotImplementedException();
        }
    }
}
