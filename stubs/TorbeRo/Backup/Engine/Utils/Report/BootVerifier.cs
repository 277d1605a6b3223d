// Stand-in for the Hyper-V host that boots restored disks and lists VM configuration files: a VM is a folder with a config and disk files.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorbeRo.Backup.Engine.Utils.Report
{
    public static class BootVerifier
    {
        public static void CreateVm(string hostName, string vmName, bool useUefi, string[] diskPaths)
        {
            throw new NotImplementedException();
        }

        public static void StartVm(string hostName, string vmName)
        {
            throw new NotImplementedException();
        }

        public static void StopVm(string hostName, string vmName)
        {
            throw new NotImplementedException();
        }

        public static void DeleteVm(string hostName, string vmName)
        {
            throw new NotImplementedException();
        }

        public static bool CaptureScreen(string hostName, string vmName, int width, int height, string outputPath, string caption)
        {
            throw new NotImplementedException();
        }

        /// <summary>Configuration files (*.vmcx) of a machine of the host folder; its snapshots' ones under Snapshots when asked.</summary>
        public static List<string> A(string vmName, bool includeSnapshots, string hostName)
        {
            string folder = TorbeRo.Backup.Engine.Status.HyperVHostSession.GetVmFolder(vmName);
            return System.IO.Directory.GetFiles(folder, "*.vmcx", includeSnapshots ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly).ToList();
        }
    }
}
