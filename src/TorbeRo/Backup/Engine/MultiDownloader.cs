using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Restores all files of a stored virtual machine in one pass, each decrypted with the plan
    /// password and the settings stored with its group. Reading stored files belongs to the storage design.
    /// </summary>
    public class MultiDownloader : BackupItem
    {
        public MultiDownloader(PlanStatus status, AccountContext store, string password, string vmDir,
            List<Tuple<VimVmFile, string>> files, BackupVersion version)
        {
            PlanStatus = status;
            Store = store;
            Password = password;
            VmDir = vmDir;
            Files = files;
            Version = version;
            Name = vmDir;
        }

        protected PlanStatus PlanStatus { get; private set; }

        protected AccountContext Store { get; private set; }

        protected string Password { get; private set; }

        protected string VmDir { get; private set; }

        protected List<Tuple<VimVmFile, string>> Files { get; private set; }

        protected BackupVersion Version { get; private set; }

        public override void Execute()
        {
            throw new NotImplementedException();
        }
    }
}
