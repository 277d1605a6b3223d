// Stand-in for the VMware vSphere API client: connects to the host folder that stands for an ESXi host (its version is the version line of host.cfg).
using System;
using System.Linq;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A client of the ESXi stand-in. Connect and OpenSession are one operation under the callers'
    /// names; GetApiVersion is the host version.
    /// </summary>
    public class EsxiClient
    {
        public string ServerAddress { get; private set; }

        public Version Version { get; private set; }

        public ConnectionSettings CreateSettings()
        {
            return new ConnectionSettings();
        }

        /// <summary>Opens a session on the host folder; the host name is the address asked for.</summary>
        public IEsxiSessionCore Connect(ConnectionSettings settings)
        {
            if (!System.IO.Directory.Exists(EngineSettings.Instance.EsxiHostFolder))
            {
                throw new System.IO.DirectoryNotFoundException("ESXi host folder not found: " + EngineSettings.Instance.EsxiHostFolder);
            }
            ServerAddress = settings.Host ?? settings.ConnectionHost;
            Version = new Version(EsxiVmEnumerator.HostSettings("version").Single());
            ticket = Guid.NewGuid().ToString();
            return new EsxiSession(this, ServerAddress);
        }

        public IEsxiSessionCore OpenSession(ConnectionSettings settings)
        {
            return Connect(settings);
        }

        public Version GetApiVersion()
        {
            return Version;
        }

        private string ticket;

        public string GetSessionTicket()
        {
            return ticket;
        }

        /// <summary>SHA-1 of the host folder path, in the thumbprint's form.</summary>
        public string GetSslThumbprint()
        {
            byte[] hash = System.Security.Cryptography.SHA1.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(EngineSettings.Instance.EsxiHostFolder));
            return BitConverter.ToString(hash).Replace('-', ':');
        }
    }
}
