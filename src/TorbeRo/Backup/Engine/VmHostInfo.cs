using System;
using System.Collections.Generic;
using System.Linq;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A host whose machines have backups in storage. GetVMData looks a machine up by name
    /// (without regard to case).
    /// </summary>
    public class VmHostInfo
    {
        public VmHostInfo(string name)
        {
            Name = name;
            Machines = new List<VmInfo>();
        }

        public string Name { get; private set; }

        public List<VmInfo> Machines { get; private set; }

        public VmInfo GetVMData(string vmName)
        {
            return Machines.FirstOrDefault(m => string.Equals(m.Name, vmName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
