// Stand-in for reading a Hyper-V machine's snapshot settings from its configuration files in the host folder: each *.vmcx under Snapshots is a snapshot, and the running state holds the machine's disk files.
using System.Linq;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Base.StreamImpl;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The snapshot settings of one machine as its files (HyperVConfigFileSet) record them.
    /// </summary>
    public class HyperVSnapshotConfigReader
    {
        private readonly HyperVConfigFileSet source;
        private readonly string vmName;
        private readonly ICancelable cancel;

        public HyperVSnapshotConfigReader(HyperVConfigFileSet source, string vmName, ICancelable cancel)
        {
            this.source = source;
            this.vmName = vmName;
            this.cancel = cancel;
        }

        /// <summary>
        /// The machine's snapshots: one per configuration file in a Snapshots folder (its name is the id), and its
        /// running state (id: the machine's name) with the machine's *.vhd/*.vhdx files, named as the account's
        /// history keeps them (the host is the host folder's name).
        /// </summary>
        public HyperVSnapshotConfig GetConfig()
        {
            var snapshots = source.Files.Where(f => System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(f)) == "Snapshots")
                .Select(f => new HyperVSnapshot { Id = System.IO.Path.GetFileNameWithoutExtension(f) }).ToList();
            var running = new HyperVSnapshot { Id = vmName };
            string host = System.IO.Path.GetFileName(EngineSettings.Instance.HyperVHostFolder.TrimEnd(System.IO.Path.DirectorySeparatorChar));
            running.Disks.AddRange(System.IO.Directory.GetFiles(HyperVHostSession.GetVmFolder(vmName)).Where(f => f.EndsWith(".vhd") || f.EndsWith(".vhdx"))
                .Select(f => new HyperVSnapshotDisk { Path = LocalPathResolver.GetPath(false, host, HostType.HyperV, vmName, System.IO.Path.GetFileName(f)).Replace('\\', '/') }));
            snapshots.Add(running);
            return new HyperVSnapshotConfig { Snapshots = snapshots, RunningSnapshotId = vmName };
        }
    }
}
