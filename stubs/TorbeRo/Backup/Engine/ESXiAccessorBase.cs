// Stand-in for loading the VMware disk library (VDDK) matching the host version: nothing to load for the host folder.
using System;

namespace TorbeRo.Backup.Engine
{
    public class ESXiAccessorBase : IDisposable
    {
        protected ESXiAccessorBase(Version version, string runtimeDirectory)
        {
            Version = version;
            RuntimeDirectory = runtimeDirectory;
        }

        public Version Version { get; private set; }

        public string RuntimeDirectory { get; private set; }

        public static ESXiAccessorBase CreateInstance(Version version, string runtimeDirectory)
        {
            return new ESXiAccessorBase(version, runtimeDirectory);
        }

        public void Dispose()
        {
        }
    }
}
