using System;
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// Writes each file's stored version (rebuilt from its block chain when stored at block level)
        /// to its restore location. The stored file is VmDir, then the file's path below its snapshot folder.
        /// </summary>
        public override void Execute()
        {
            HistoryDatabase history = Store.GetDatabase();
            foreach (Tuple<VimVmFile, string> file in Files)
            {
                string local = file.Item1.SourceFile.LocalPath;
                List<FileVersion> versions = history.GetFile(HistoryComparer.StoredForm(VmDir + "\\" + local.Substring(local.LastIndexOf('|') + 1))).Versions;
                FileVersion version = versions.Last(v => v.ModifyDateUTC == file.Item1.ModifiedUTC);
                string target = file.Item2.Replace('\\', System.IO.Path.DirectorySeparatorChar);
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                using (System.IO.Stream output = System.IO.File.Create(target))
                {
                    if (version.IsBlockLevelFullVersion.HasValue)
                    {
                        BlockLevelVersionItem.Restore(Store.GetConnection(), versions, version, output);
                    }
                    else
                    {
                        using (System.IO.Stream stored = Store.GetConnection().OpenStoredVersion(version.CloudPath))
                        {
                            stored.CopyTo(output);
                        }
                    }
                }
            }
        }
    }
}
