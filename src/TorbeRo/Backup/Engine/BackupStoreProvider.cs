using System;
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// The plan's archive: its runs, oldest first, from the versions stored under its archive
        /// folders (CloudPathResolver.GetArchiveBunchName, full or not); null when none is stored.
        /// </summary>
        public ArchiveInfo FindArchive(string bunchName)
        {
            string prefix = "/" + CloudPathResolver.GetArchiveBunchName(bunchName);
            var runs = GetDatabase().GetFiles().SelectMany(f => f.Versions).Where(v => v.CloudPath != null && v.CloudPath.StartsWith(prefix, StringComparison.Ordinal))
                .GroupBy(v => v.BackupDateUTC).OrderBy(g => g.Key).ToList();
            if (runs.Count == 0)
            {
                return null;
            }
            var archive = new ArchiveInfo(bunchName);
            archive.AsList().AddRange(runs.Select(g => new ArchiveVersion(g.First().CloudPath.Split('/')[1], g.Key)));
            return archive;
        }

        public ArchiveRepository GetRepository()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The machine stored under the given path (host type\host\machine, as LocalPathResolver lays it
        /// out), or null: one snapshot per stored backup description, at its modify time, holding the
        /// machine's folder with its other stored files. A file's path on the machine is the item path
        /// of that folder at the snapshot's time (CloudPathResolver.GetSubPath), then its name.
        /// </summary>
        public StoredVmInfo GetVmOwnerPath(string vmFilePath)
        {
            string folder = HistoryComparer.StoredForm(vmFilePath).TrimEnd('/') + "/";
            List<PlanHistory.File> files = GetDatabase().GetFiles().Where(f => f.HistoryPath.StartsWith(folder, StringComparison.Ordinal)).ToList();
            PlanHistory.File description = files.FirstOrDefault(f => f.HistoryPath == folder + LocalPathResolver.BackupDescriptionFileName);
            if (description == null)
            {
                return null;
            }
            files.Remove(description);
            string vmName = folder.TrimEnd('/').Substring(folder.TrimEnd('/').LastIndexOf('/') + 1);
            var vm = new StoredVmInfo(vmFilePath, new StoredVmIndex(3));
            foreach (FileVersion point in description.Versions)
            {
                var root = new VmFolder { Name = vmName };
                string prefix = CloudPathResolver.GetSubPath(vmFilePath, point.ModifyDateUTC, vmName) + "\\";
                for (int index = 0; index < files.Count; index++)
                {
                    var file = new VimVmFile { Name = files[index].HistoryPath.Substring(folder.Length).Replace('/', '\\') };
                    file.Versions.AddRange(files[index].Versions.Select(v => new VimVmFile { Name = file.Name, ModifiedUTC = v.ModifyDateUTC,
                        SourceFile = new VimVmFile.SourceLocation { LocalPath = prefix + file.Name }, Disk = new VimVmFile.StoredDisk { Index = index } }));
                    root.Files.Add(file);
                }
                var snapshot = new VimSnapshotDescription { CreatedUTC = point.ModifyDateUTC };
                snapshot.Folders.Add(root);
                vm.Snapshots.Add(snapshot);
            }
            return vm;
        }
    }
}
