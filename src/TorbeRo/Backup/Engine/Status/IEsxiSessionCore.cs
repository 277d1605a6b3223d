using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// An open session on a virtual machine host (ESXi or Hyper-V), as the VM backup engines use
    /// it. Sw and GetVirtualMachines both list the machines; A() is the host name.
    /// </summary>
    public interface IEsxiSessionCore : IDisposable
    {
        EsxiClient GetClient();

        string A();

        bool TryGetSnapshotName(out string name);

        void Refresh();

        IEnumerable<VirtualMachine> Sw(abh cancel);

        List<VirtualMachine> GetVirtualMachines(CancellationState cancel);

        List<EsxiDatacenter> GetDatacenters(abh cancel);

        EsxiDatacenter GetDatacenter(List<string> machineFilter, abh cancel);
    }
}
