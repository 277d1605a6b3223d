// Stand-in for a vSphere virtual machine: a subfolder of the host folder with a config file and disk files; snapshots and power state are kept beside them.
using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    public class EsxiVirtualMachine : VirtualMachine
    {
        /// <summary>The host's reference of the machine (its folder on the stand-in).</summary>
        public string Identifier { get; set; }

        public string ConfigPath { get; set; }

        public string GetReference()
        {
            return Identifier;
        }

        public string GetConfigPath()
        {
            return ConfigPath;
        }

        public List<VirtualDisk2> GetDisks()
        {
            throw new NotImplementedException();
        }

        public VmConfigSource CreateSnapshot(string name, bool quiesce, abh cancel)
        {
            throw new NotImplementedException();
        }

        public VmConfigSource FindSnapshot(string name)
        {
            throw new NotImplementedException();
        }

        public List<VmConfigSource> GetSnapshots()
        {
            throw new NotImplementedException();
        }

        public void RemoveSnapshot(SnapshotHandle snapshot, bool removeChildren, abh cancel)
        {
            throw new NotImplementedException();
        }

        public void RemoveSnapshot(SnapshotHandle snapshot, bool removeChildren, CancellationState cancel)
        {
            throw new NotImplementedException();
        }

        public bool LockOnVCenter(string host, string login, string password, int port, string sessionTicket)
        {
            throw new NotImplementedException();
        }

        public void UnlockOnVCenter(string host, string login, string password, int port, string sessionTicket)
        {
            throw new NotImplementedException();
        }

        public void PowerOn(EsxiDatacenter host, abh cancel)
        {
            throw new NotImplementedException();
        }

        public void PowerOff(abh cancel)
        {
            throw new NotImplementedException();
        }

        public void Shutdown(abh cancel)
        {
            throw new NotImplementedException();
        }

        public void Unconfigure(abh cancel)
        {
            throw new NotImplementedException();
        }

        public void Delete(abh cancel)
        {
            throw new NotImplementedException();
        }
    }
}
