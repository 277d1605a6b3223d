// Stand-in for a virtual machine host provider: opens sessions on the folder that stands for the host.
using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Opens sessions on a virtual machine host: Su() reads the connection settings, SU(settings)
    /// opens a session with them.
    /// </summary>
    public class HostProvider
    {
        public virtual object Su()
        {
            throw new NotImplementedException();
        }

        public virtual IEsxiSessionCore SU(object settings)
        {
            throw new NotImplementedException();
        }
    }
}
