using System;
using System.IO;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Gives the identifier of this machine: the system machine id when the system has one,
    /// otherwise the machine name.
    /// </summary>
    public class MachineSidProvider
    {
        private const string MachineIdFile = "/etc/machine-id";

        public virtual string GetMachineSid()
        {
            if (File.Exists(MachineIdFile))
            {
                string id = File.ReadAllText(MachineIdFile).Trim();
                if (id.Length > 0)
                {
                    return id;
                }
            }
            return Environment.MachineName;
        }
    }
}
