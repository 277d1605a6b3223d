// Stand-in for a vSphere virtual machine: a subfolder of a datastore folder with a .vmx config (key = "value" lines) and raw disk image files; a snapshot is a frozen copy of the disks in snapshots/<name>, a change id the block hashes kept in <disk>.ctk/<n>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Keeps a machine as a folder whose .vmx lines Load reads into a dictionary and each Set
    /// rewrites whole, so power state and change tracking persist on disk. Create makes the folder,
    /// the config and disk files sized to their capacity, then reloads them through Load.
    /// CreateSnapshot copies each disk into snapshots/&lt;name&gt; and, with change tracking on,
    /// stores an MD5 hash for each 64 KiB block under a numbered change id. GetChangedAreas
    /// compares two of those hash files block by block and reports each differing block as an area.
    /// </summary>
    public class EsxiVirtualMachine : VirtualMachine
    {
        private const int BlockSize = 64 * 1024;
        private Dictionary<string, string> config = new Dictionary<string, string>();

        /// <summary>The host's reference of the machine (its folder on the stand-in).</summary>
        public string Identifier { get; set; }

        public string ConfigPath { get; set; }

        /// <summary>Reads a machine from its .vmx file.</summary>
        public static EsxiVirtualMachine Load(string configPath)
        {
            var vm = new EsxiVirtualMachine { ConfigPath = configPath, Identifier = Path.GetDirectoryName(configPath) };
            foreach (KeyValuePair<string, string> setting in ReadSettings(configPath))
            {
                vm.config[setting.Key] = setting.Value;
            }
            vm.Name = vm.Get("displayName");
            vm.Uuid = vm.Get("uuid.bios");
            vm.PowerState = vm.Get("powerState") == "poweredOn" ? VMPowerStates.PoweredOn : VMPowerStates.PoweredOff;
            vm.CbtSupported = true;
            vm.CbtEnabled = string.Equals(vm.Get("ctkEnabled"), "TRUE", StringComparison.OrdinalIgnoreCase);
            return vm;
        }

        /// <summary>The key = "value" lines of a config file (.vmx, host.cfg).</summary>
        public static IEnumerable<KeyValuePair<string, string>> ReadSettings(string path)
        {
            return File.ReadAllLines(path).Where(l => l.Contains("=")).Select(l => new KeyValuePair<string, string>(
                l.Substring(0, l.IndexOf('=')).Trim(), l.Substring(l.IndexOf('=') + 1).Trim().Trim('"'))).ToList();
        }

        /// <summary>Writes a new machine folder in the datastore (name, or name_N when taken) with its config and empty disks.</summary>
        public static EsxiVirtualMachine Create(VMConfigESXi vmConfig, string name, EsxiDatastore datastore, bool keepDiskIdentity)
        {
            string folder = Path.Combine(datastore.Path, name);
            for (int n = 1; Directory.Exists(folder); n++)
            {
                folder = Path.Combine(datastore.Path, name + "_" + n);
            }
            Directory.CreateDirectory(folder);
            var lines = new List<string> { "displayName = \"" + name + "\"", "uuid.bios = \"" + Guid.NewGuid() + "\"", "guestOS = \"" + vmConfig.GuestId + "\"",
                "memSize = \"" + vmConfig.MemoryMB + "\"", "numvcpus = \"" + vmConfig.NumCPUs + "\"", "powerState = \"poweredOff\"" };
            for (int i = 0; i < vmConfig.Disks.Count; i++)
            {
                VMConfigESXi.DiskConfig disk = vmConfig.Disks[i];
                string file = Path.HasExtension(disk.Name) ? disk.Name : disk.Name + ".vmdk";
                lines.Add("disk" + i + ".fileName = \"" + file + "\"");
                lines.Add("disk" + i + ".label = \"" + disk.Name + "\"");
                lines.Add("disk" + i + ".uuid = \"" + (keepDiskIdentity && !string.IsNullOrEmpty(disk.Uuid) ? disk.Uuid : Guid.NewGuid().ToString()) + "\"");
                using (var stream = File.Create(Path.Combine(folder, file)))
                {
                    stream.SetLength(disk.Capacity);
                }
            }
            File.WriteAllLines(Path.Combine(folder, name + ".vmx"), lines);
            return Load(Path.Combine(folder, name + ".vmx"));
        }

        private string Get(string key)
        {
            string value;
            return config.TryGetValue(key, out value) ? value : null;
        }

        private void Set(string key, string value)
        {
            config[key] = value;
            File.WriteAllLines(ConfigPath, config.Select(e => e.Key + " = \"" + e.Value + "\""));
        }

        public string GetReference()
        {
            return Identifier;
        }

        public string GetConfigPath()
        {
            return ConfigPath;
        }

        public List<EsxiVirtualDisk> GetDisks()
        {
            return GetDisks(Identifier);
        }

        /// <summary>The disks of the config, their files read in the given folder (the machine's or a snapshot's).</summary>
        private List<EsxiVirtualDisk> GetDisks(string folder)
        {
            var disks = new List<EsxiVirtualDisk>();
            for (int i = 0; Get("disk" + i + ".fileName") != null; i++)
            {
                string file = Get("disk" + i + ".fileName");
                string path = Path.Combine(folder, file);
                disks.Add(new EsxiVirtualDisk
                {
                    FileName = file, Name = Get("disk" + i + ".label") ?? file, Path = path, BackingFileName = path,
                    Id = new Guid(Get("disk" + i + ".uuid")), ControllerKey = 1000, UnitNumber = i, DeviceKey = 2000 + i,
                    CapacityInBytes = new FileInfo(path).Length
                });
            }
            return disks;
        }

        public override IEnumerable<EsxiVmDiskRef> GetFiles()
        {
            return GetDisks();
        }

        public override void SetCbtEnabled(bool enabled)
        {
            base.SetCbtEnabled(enabled);
            Set("ctkEnabled", enabled ? "TRUE" : "FALSE");
        }

        /// <summary>Freezes a copy of the disks; with change tracking on, records each disk's block hashes under a new change id.</summary>
        public VmConfigSource CreateSnapshot(string name, bool quiesce, RunCancelToken cancel)
        {
            // quiesce is ignored here, unlike vSphere, which quiesces the guest file systems
            // through VMware Tools when asked. The snapshot is also a full copy of each disk,
            // where vSphere starts a delta disk that later writes go to.
            string folder = Path.Combine(Identifier, "snapshots", name);
            List<EsxiVirtualDisk> disks = GetDisks();
            Directory.CreateDirectory(folder);
            foreach (EsxiVirtualDisk disk in disks)
            {
                File.Copy(disk.Path, Path.Combine(folder, disk.FileName), true);
                if (IsCbtEnabled())
                {
                    string ctk = disk.Path + ".ctk";
                    Directory.CreateDirectory(ctk);
                    int id = Directory.GetFiles(ctk).Length + 1;
                    File.WriteAllBytes(Path.Combine(ctk, id.ToString()), BlockHashes(Path.Combine(folder, disk.FileName)));
                    File.WriteAllText(Path.Combine(folder, disk.FileName + ".changeid"), disk.Id + "/" + id);
                }
            }
            return FindSnapshot(name);
        }

        private static byte[] BlockHashes(string path)
        {
            var hashes = new MemoryStream();
            using (var md5 = System.Security.Cryptography.MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                var buffer = new byte[BlockSize];
                int n;
                while ((n = stream.Read(buffer, 0, BlockSize)) > 0)
                {
                    hashes.Write(md5.ComputeHash(buffer, 0, n), 0, 16);
                }
            }
            return hashes.ToArray();
        }

        /// <summary>The snapshot of that name: its config and the frozen disks (the disk name is the frozen file's path).</summary>
        public VmConfigSource FindSnapshot(string name)
        {
            string folder = Path.Combine(Identifier, "snapshots", name);
            if (!Directory.Exists(folder))
            {
                return null;
            }
            var snapshot = new VmConfigSource { Name = name, Disks = GetDisks(folder) };
            snapshot.Config = new VMConfigESXi { Name = Name, GuestId = Get("guestOS"), MemoryMB = long.Parse(Get("memSize") ?? "0"), NumCPUs = int.Parse(Get("numvcpus") ?? "1"), DatastoreName = Path.GetFileName(Path.GetDirectoryName(Identifier)) };
            foreach (EsxiVirtualDisk disk in snapshot.Disks)
            {
                string changeId = Path.Combine(folder, disk.FileName + ".changeid");
                disk.ChangeId = File.Exists(changeId) ? File.ReadAllText(changeId) : null;
                disk.Name = disk.Path;
                snapshot.Config.Disks.Add(new VMConfigESXi.DiskConfig { Name = disk.FileName, Uuid = disk.Id.ToString(), DeviceKey = disk.DeviceKey, ChangeId = disk.ChangeId, Capacity = disk.CapacityInBytes });
            }
            return snapshot;
        }

        public List<VmConfigSource> GetSnapshots()
        {
            string folder = Path.Combine(Identifier, "snapshots");
            return Directory.Exists(folder) ? Directory.GetDirectories(folder).Select(f => FindSnapshot(Path.GetFileName(f))).ToList() : new List<VmConfigSource>();
        }

        /// <summary>Areas (offset, length) whose block hashes differ between the given change id and the snapshot's.</summary>
        public override Dictionary<long, long> GetChangedAreas(SnapshotHandle snapshot, int deviceKey, long capacity, string changeId)
        {
            EsxiVirtualDisk disk = ((VmConfigSource)snapshot).Disks.First(d => d.DeviceKey == deviceKey);
            string ctk = Path.Combine(Identifier, disk.FileName + ".ctk");
            byte[] before = File.ReadAllBytes(Path.Combine(ctk, changeId.Split('/')[1]));
            byte[] now = File.ReadAllBytes(Path.Combine(ctk, disk.ChangeId.Split('/')[1]));
            var areas = new Dictionary<long, long>();
            for (int i = 0; i * 16 < now.Length; i++)
            {
                if (i * 16 >= before.Length || !now.Skip(i * 16).Take(16).SequenceEqual(before.Skip(i * 16).Take(16)))
                {
                    areas[(long)i * BlockSize] = Math.Min(BlockSize, capacity - (long)i * BlockSize);
                }
            }
            return areas;
        }

        public void RemoveSnapshot(SnapshotHandle snapshot, bool removeChildren, RunCancelToken cancel)
        {
            RemoveSnapshot(snapshot, removeChildren, (CancellationState)cancel);
        }

        public void RemoveSnapshot(SnapshotHandle snapshot, bool removeChildren, CancellationState cancel)
        {
            // removeChildren is ignored here, unlike vSphere, which also removes the snapshot's
            // child snapshots when it is true; snapshots here form no tree.
            Directory.Delete(Path.Combine(Identifier, "snapshots", ((VmConfigSource)snapshot).Name), true);
        }

        /// <summary>A lock file in the machine folder; false when another holds it.</summary>
        public bool LockOnVCenter(string host, string login, string password, int port, string sessionTicket)
        {
            string path = Path.Combine(Identifier, ".lock");
            if (File.Exists(path))
            {
                return false;
            }
            File.WriteAllText(path, sessionTicket);
            return true;
        }

        public void UnlockOnVCenter(string host, string login, string password, int port, string sessionTicket)
        {
            File.Delete(Path.Combine(Identifier, ".lock"));
        }

        public void PowerOn(EsxiDatacenter host, RunCancelToken cancel)
        {
            Set("powerState", "poweredOn");
            PowerState = VMPowerStates.PoweredOn;
        }

        public void PowerOff(RunCancelToken cancel)
        {
            Set("powerState", "poweredOff");
            PowerState = VMPowerStates.PoweredOff;
        }

        public void Shutdown(RunCancelToken cancel)
        {
            // Powers off at once here, unlike a vSphere guest shutdown, which asks the guest OS
            // through VMware Tools to shut itself down.
            PowerOff(cancel);
        }

        /// <summary>Takes the machine out of the inventory and keeps its files: the config is renamed.</summary>
        public void Unconfigure(RunCancelToken cancel)
        {
            File.Move(ConfigPath, ConfigPath + ".unregistered");
        }

        public void Delete(RunCancelToken cancel)
        {
            Directory.Delete(Identifier, true);
        }
    }
}
