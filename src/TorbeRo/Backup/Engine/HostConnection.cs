using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The virtual machine backups found in a storage account: hosts, their machines and versions,
    /// and the stored disks by history path. GetHost and FindHost are
    /// one lookup by host name (without regard to case). Reading the hosts from storage follows
    /// the storage layout (LocalPathResolver) and is done on first use.
    /// </summary>
    public class HostConnection
    {
        private List<VmHostInfo> hosts;
        private List<DiskHistory> disks;

        protected HostConnection(BaseConnection connection, bool refresh)
        {
            Connection = connection;
            Refresh = refresh;
        }

        protected BaseConnection Connection { get; private set; }

        /// <summary>True when the account may be read afresh (not a restore-only account).</summary>
        protected bool Refresh { get; private set; }

        public List<VmHostInfo> Hosts
        {
            get
            {
                if (hosts == null)
                {
                    hosts = LoadHosts();
                }

                return hosts;
            }
        }

        public List<DiskHistory> Disks
        {
            get
            {
                if (disks == null)
                {
                    disks = LoadDisks();
                }

                return disks;
            }
        }

        public static HostConnection Create(BaseConnection connection, bool refresh)
        {
            return new HostConnection(connection, refresh);
        }

        public BaseConnection GetConnection()
        {
            return Connection;
        }

        public VmHostInfo GetHost(string hostName)
        {
            return Hosts.FirstOrDefault(h => string.Equals(h.Name, hostName, StringComparison.OrdinalIgnoreCase));
        }

        public VmHostInfo FindHost(string hostName)
        {
            return GetHost(hostName);
        }

        /// <summary>
        /// The hosts and machines whose backup description (LocalPathResolver.BackupDescriptionFileName)
        /// the account's history holds; each stored description is a restore point, at its modify time.
        /// </summary>
        protected virtual List<VmHostInfo> LoadHosts()
        {
            var found = new List<VmHostInfo>();
            foreach (PlanHistory.File file in SqliteDatabaseAccessor.GetDatabaseUtil(Connection, !Refresh).GetFiles())
            {
                string[] parts = file.HistoryPath.Split('/');
                if (parts.Length != 5 || parts[4] != Status.LocalPathResolver.BackupDescriptionFileName)
                {
                    continue;
                }
                VmHostInfo host = found.FirstOrDefault(h => h.Name == parts[2]);
                if (host == null)
                {
                    found.Add(host = new VmHostInfo(parts[2]));
                }
                var vm = new VmInfo(parts[3]);
                vm.Versions.AddRange(file.Versions.Select(v => ToVersion(parts, v)));
                host.Machines.Add(vm);
            }
            return found;
        }

        /// <summary>A restore point, listing the files its stored description (HyperVBackupData or, for ESXi, VMBackupData XML) names.</summary>
        private BrowserItem ToVersion(string[] parts, FileVersion description)
        {
            var version = new BrowserItem { Name = parts[3], Version = description.ModifyDateUTC };
            using (System.IO.Stream stored = Connection.OpenStoredVersion(description.CloudPath))
            {
                version.Data = new System.Xml.Serialization.XmlSerializer(parts[1] == LocalPathResolver.HyperVFolderName ? typeof(Plan.VM.HyperVBackupData) : typeof(Plan.VM.VMBackupData)).Deserialize(stored);
                version.Files.AddRange(((BaseVMBackupData)version.Data).Files);
            }
            return version;
        }

        /// <summary>Each stored machine file but the backup description is a disk with a snapshot per machine version.</summary>
        protected virtual List<DiskHistory> LoadDisks()
        {
            var result = new List<DiskHistory>();
            foreach (BrowserItem version in Hosts.SelectMany(h => h.Machines).SelectMany(m => m.Versions))
            {
                foreach (VMFile file in version.Files.Where(f => f.VMFileType != VMFileType.Sqlite))
                {
                    string diskName;
                    HostType hostType;
                    string path = LocalPathResolver.Parse(file.HistoryPath, out diskName, out hostType);
                    DiskHistory disk = result.FirstOrDefault(d => d.HistoryPath == path);
                    if (disk == null)
                    {
                        result.Add(disk = new DiskHistory(path));
                        disk.Items.Add(new DiskEntry(diskName));
                    }
                    var snapshot = new DiskSnapshot(version.Version);
                    snapshot.Items.Add(file);
                    disk.Items[0].Snapshots.Add(snapshot);
                }
            }
            return result;
        }

        /// <summary>A stored disk file of a machine and the disks (images) kept in it.</summary>
        public class DiskHistory
        {
            public DiskHistory(string historyPath)
            {
                HistoryPath = historyPath;
                Items = new List<DiskEntry>();
            }

            public string HistoryPath { get; private set; }

            public List<DiskEntry> Items { get; private set; }
        }

        /// <summary>One disk with its stored snapshots.</summary>
        public class DiskEntry
        {
            public DiskEntry(string diskName)
            {
                DiskName = diskName;
                Snapshots = new List<DiskSnapshot>();
            }

            public string DiskName { get; private set; }

            public List<DiskSnapshot> Snapshots { get; private set; }

            /// <summary>The newest snapshot not later than the given time, or null.</summary>
            public DiskSnapshot GetVMSnapShot(DateTime pointInTime)
            {
                return Snapshots.Where(s => s.CreatedUTC <= pointInTime).OrderByDescending(s => s.CreatedUTC).FirstOrDefault();
            }
        }

        /// <summary>The stored parts (files) of one disk snapshot.</summary>
        public class DiskSnapshot
        {
            public DiskSnapshot(DateTime createdUtc)
            {
                CreatedUTC = createdUtc;
                Items = new List<VMFile>();
            }

            public DateTime CreatedUTC { get; private set; }

            public List<VMFile> Items { get; private set; }
        }
    }
}
