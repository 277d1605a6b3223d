// Stand-in for a vSphere API session: lists and creates machines (subfolders with a config file and disk files) in the host folder.
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// An open session on the ESXi stand-in.
    /// GetVirtualMachines lists the machines; GetHostName() and HostName name the host.
    /// </summary>
    public class EsxiSession : IEsxiSessionCore
    {
        public EsxiSession(EsxiClient provider, string hostName)
        {
            Provider = provider;
            HostName = hostName;
        }

        public EsxiClient Provider { get; private set; }

        public string HostName { get; private set; }

        public EsxiClient GetClient()
        {
            return Provider;
        }

        public string GetHostName()
        {
            return HostName;
        }

        public bool TryGetSnapshotName(out string name)
        {
            name = null;
            return false;
        }

        public void Refresh()
        {
        }

        public void FlushChangesToServer()
        {
        }

        public List<VirtualMachine> GetVirtualMachines(CancellationState cancel)
        {
            return GetDatacenter(null, null).GetVirtualMachines(null).ToList();
        }

        public List<EsxiDatacenter> GetDatacenters(RunCancelToken cancel)
        {
            return new List<EsxiDatacenter> { GetDatacenter(null, cancel) };
        }

        /// <summary>The host folder (EngineSettings.EsxiHostFolder) as the one datacenter.</summary>
        public EsxiDatacenter GetDatacenter(List<string> machineFilter, RunCancelToken cancel)
        {
            return new EsxiDatacenter { Name = HostName, Folder = EngineSettings.Instance.EsxiHostFolder };
        }

        public EsxiDatacenter FindHost(string hostName, RunCancelToken cancel)
        {
            return GetDatacenter(null, cancel);
        }

        public EsxiVirtualMachine CreateVirtualMachine(VMConfigESXi config, string name, EsxiDatacenter datacenter, EsxiDatastore datastore, bool keepDiskIdentity, RunCancelToken cancel)
        {
            return EsxiVirtualMachine.Create(config, name, datastore, keepDiskIdentity);
        }

        public void Disconnect()
        {
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
