// Stand-in for the vSphere inventory queries of the licence check: hosts, their machines and CPU socket counts, read from the host folder. The socket count stays a licence check.
using System;
using System.Collections.Generic;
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

        public bool IsVCenter(CancelableState cancel)
        {
            throw new NotImplementedException();
        }

        public List<ResolvedPlanEntry> GetHosts(CancelableState cancel)
        {
            throw new NotImplementedException();
        }

        public List<ResolvedEntry> GetVirtualMachines(string hostName, CancelableState cancel)
        {
            throw new NotImplementedException();
        }

        public int GetSocketCount(string hostName, CancelableState cancel)
        {
            throw new NotImplementedException();
        }
    }
}
