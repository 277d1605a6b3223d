using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// An open session on a virtual machine host (ESXi or Hyper-V), as the VM backup engines use
    /// it. GetVirtualMachines lists the machines; GetHostName() is the host name.
    /// </summary>
    public interface IEsxiSessionCore : IDisposable
    {
        EsxiClient GetClient();

        string GetHostName();

        bool TryGetSnapshotName(out string name);

        void Refresh();

        List<VirtualMachine> GetVirtualMachines(CancellationState cancel);

        List<EsxiDatacenter> GetDatacenters(RunCancelToken cancel);

        EsxiDatacenter GetDatacenter(List<string> machineFilter, RunCancelToken cancel);
    }
}
