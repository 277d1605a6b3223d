// Stand-in for the vSphere inventory queries of the licence check: hosts, their machines and CPU socket counts, read from the host folder. The socket count stays a licence check.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    public class EsxiVmEnumerator
    {
        public EsxiVmEnumerator(string host, string login, string password)
        {
            Host = host;
            Login = login;
            Password = password;
        }

        public string Host { get; private set; }

        public string Login { get; private set; }

        public string Password { get; private set; }

        /// <summary>The host folder is a single host, never a vCenter.</summary>
        public bool IsVCenter(CancelableState cancel)
        {
            return false;
        }

        public List<ResolvedPlanEntry> GetHosts(CancelableState cancel)
        {
            return new List<ResolvedPlanEntry> { new ResolvedPlanEntry(Host) };
        }

        public List<ResolvedEntry> GetVirtualMachines(string hostName, CancelableState cancel)
        {
            return new EsxiDatacenter { Folder = EngineSettings.Instance.EsxiHostFolder }.GetVirtualMachines(null).Select(vm => new ResolvedEntry(vm.GetName())).ToList();
        }

        /// <summary>The host's processor sockets: the numCpuPkgs line of host.cfg in the host folder, 1 when absent.</summary>
        public int GetSocketCount(string hostName, CancelableState cancel)
        {
            string value = HostSettings("numCpuPkgs").FirstOrDefault();
            return value == null ? 1 : int.Parse(value);
        }

        /// <summary>The values of the host.cfg lines (key = "value") of the host folder with that key.</summary>
        public static IEnumerable<string> HostSettings(string key)
        {
            string config = Path.Combine(EngineSettings.Instance.EsxiHostFolder, "host.cfg");
            return File.Exists(config) ? EsxiVirtualMachine.ReadSettings(config).Where(s => s.Key == key).Select(s => s.Value).ToList() : new List<string>();
        }
    }
}
