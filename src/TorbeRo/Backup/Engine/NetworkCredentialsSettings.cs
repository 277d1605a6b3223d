using System;
using System.Diagnostics;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Credentials of a network share. Connect maps the share with them on Windows ("net use");
    /// elsewhere a share is expected to be mounted already and Connect does nothing.
    /// </summary>
    public class NetworkCredentialsSettings
    {
        public string Path { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public void Connect()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || string.IsNullOrEmpty(Path))
            {
                return;
            }
            var info = new ProcessStartInfo("net")
            {
                Arguments = string.Format("use \"{0}\" /user:\"{1}\" \"{2}\"", Path, Login, Password),
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
            }
        }
    }
}
