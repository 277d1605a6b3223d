// Stand-in for the VMware vSphere API client: connects to the host folder that stands for an ESXi host.
using System;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A client of the ESXi stand-in. Connect and OpenSession are one operation under the callers'
    /// names; GetVersion and GetApiVersion are the host version.
    /// </summary>
    public class EsxiClient
    {
        public string ServerAddress { get; private set; }

        public Version Version { get; private set; }

        public ConnectionSettings CreateSettings()
        {
            return new ConnectionSettings();
        }

        public IEsxiSessionCore Connect(ConnectionSettings settings)
        {
            throw new NotImplementedException();
        }

        public IEsxiSessionCore OpenSession(ConnectionSettings settings)
        {
            return Connect(settings);
        }

        public Version GetApiVersion()
        {
            return Version;
        }

        public Version GetVersion()
        {
            return Version;
        }

        public string GetSessionTicket()
        {
            throw new NotImplementedException();
        }

        public string GetSslThumbprint()
        {
            throw new NotImplementedException();
        }
    }
}
