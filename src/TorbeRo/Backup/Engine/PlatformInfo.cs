using System;
using Microsoft.Win32;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The operating system the engine runs on, and whether the licence covers it.</summary>
    public static class PlatformInfo
    {
        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>True on a Windows Server installation.</summary>
        public static bool C()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return false;
            }
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                var type = key == null ? null : key.GetValue("InstallationType") as string;
                return string.Equals(type, "Server", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>True when the licence allows running on a server system.</summary>
        public static bool e()
        {
            string message;
            return LicenseServer.Request("run on a server system", out message);
        }
    }
}
