// Stand-in for a Hyper-V host session: each subfolder of the host folder is a machine (its config and disk files); a *.vmrs runtime file marks it running.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TorbeRo.Backup.Engine.Status
{
    public class HyperVHostSession : IEsxiSessionCore
    {
        private readonly string folder;

        public HyperVHostSession(string folder)
        {
            this.folder = folder;
        }

        /// <summary>The folder of a machine of the host.</summary>
        public static string GetVmFolder(string vmName)
        {
            return Path.Combine(EngineSettings.Instance.HyperVHostFolder, vmName);
        }

        public string GetHostName()
        {
            return Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar));
        }

        public List<VirtualMachine> GetVirtualMachines(CancellationState cancel)
        {
            return Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal).Select(d => (VirtualMachine)new HyperVVirtualMachine
            {
                Name = Path.GetFileName(d),
                Folder = Path.GetFileName(d),
                PowerState = Directory.GetFiles(d, "*.vmrs").Any() ? VMPowerStates.Running : VMPowerStates.PoweredOff
            }).ToList();
        }

        public EsxiClient GetClient()
        {
            throw new NotSupportedException();
        }

        public bool TryGetSnapshotName(out string name)
        {
            name = null;
            return false;
        }

        public void Refresh()
        {
        }

        public List<EsxiDatacenter> GetDatacenters(RunCancelToken cancel)
        {
            throw new NotSupportedException();
        }

        public EsxiDatacenter GetDatacenter(List<string> machineFilter, RunCancelToken cancel)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }
    }
}
