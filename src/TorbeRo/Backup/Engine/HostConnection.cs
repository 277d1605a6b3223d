using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The virtual machine backups found in a storage account: hosts, their machines and versions,
    /// and the stored disks by history path. Create and A are one factory; GetHost, A and FindHost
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

        public static HostConnection A(BaseConnection connection, bool refresh)
        {
            return Create(connection, refresh);
        }

        public BaseConnection GetConnection()
        {
            return Connection;
        }

        public VmHostInfo GetHost(string hostName)
        {
            return Hosts.FirstOrDefault(h => string.Equals(h.Name, hostName, StringComparison.OrdinalIgnoreCase));
        }

        public VmHostInfo A(string hostName)
        {
            return GetHost(hostName);
        }

        public VmHostInfo FindHost(string hostName)
        {
            return GetHost(hostName);
        }

        /// <summary>The machine backups the account's history records, by the host and machine folders of their files.</summary>
        protected virtual List<VmHostInfo> LoadHosts()
        {
            var result = new List<VmHostInfo>();
            foreach (BaseVMBackupData data in new HistoryComparer(Connection, true, false).B().GetVmBackups().Where(d => d.Files.Count > 0))
            {
                string[] parts = data.Files[0].HistoryPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                VmHostInfo host = GetHost(result, parts[1]);
                VmInfo vm = host.GetVMData(parts[2]);
                if (vm == null)
                {
                    host.Machines.Add(vm = new VmInfo(parts[2]));
                }
                var version = new BrowserItem { Name = data.MachineName, Version = data.CreateDateUTC };
                version.Files.AddRange(data.Files);
                vm.Versions.Add(version);
            }
            return result;
        }

        private static VmHostInfo GetHost(List<VmHostInfo> hosts, string name)
        {
            VmHostInfo host = hosts.FirstOrDefault(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
            if (host == null)
            {
                hosts.Add(host = new VmHostInfo(name));
            }
            return host;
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
