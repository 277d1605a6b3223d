// Stand-in for the Hyper-V host that boots restored disks and lists VM configuration files: a VM is a folder with a config and disk files.
// A VM is a folder of the HyperVHostFolder setting holding <name>.vmcx (firmware line, then one disk path a line) and a console file.
// Starting it boots the first disk when it has the boot signature and an active volume DiscUtils reads: the guest (taken as
// Windows 10) leaves its boot marker (3855) and its started SSH service's sign (sshd.pid) on that volume, written into the VM's own
// (differencing) disk; else the console says no boot device.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DiscUtils;

namespace TorbeRo.Backup.Engine.Utils.Report
{
    public static class BootVerifier
    {
        private const long GuestBootMarker = 3855;

        private static string Folder(string vmName)
        {
            return TorbeRo.Backup.Engine.Status.HyperVHostSession.GetVmFolder(vmName);
        }

        public static void CreateVm(string hostName, string vmName, bool useUefi, string[] diskPaths)
        {
            Directory.CreateDirectory(Folder(vmName));
            File.WriteAllLines(Path.Combine(Folder(vmName), vmName + ".vmcx"), new[] { useUefi ? "UEFI" : "BIOS" }.Concat(diskPaths));
            File.WriteAllText(Path.Combine(Folder(vmName), "console"), "Off");
        }

        public static void StartVm(string hostName, string vmName)
        {
            string console = "No boot device";
            using (VirtualDisk disk = VirtualDisk.OpenDisk(File.ReadAllLines(Path.Combine(Folder(vmName), vmName + ".vmcx"))[1], "VHD", FileAccess.ReadWrite, null, null))
            using (DiscFileSystem fs = DiskInspector.OpenBootVolume(disk))
            {
                if (fs != null)
                {
                    fs.CreateDirectory(Path.GetDirectoryName(PartitionProbe.MarkerPath));
                    using (Stream marker = fs.OpenFile(PartitionProbe.MarkerPath, FileMode.Create))
                    {
                        marker.Write(BitConverter.GetBytes(GuestBootMarker), 0, 8);
                    }
                    fs.CreateDirectory(Path.GetDirectoryName(DiskInspector.SshSignPath));
                    fs.OpenFile(DiskInspector.SshSignPath, FileMode.Create).Dispose();
                    console = "Started from volume " + fs.VolumeLabel;
                }
            }
            File.WriteAllText(Path.Combine(Folder(vmName), "console"), console);
        }

        public static void StopVm(string hostName, string vmName)
        {
            File.WriteAllText(Path.Combine(Folder(vmName), "console"), "Off");
        }

        public static void DeleteVm(string hostName, string vmName)
        {
            Directory.Delete(Folder(vmName), true);
        }

        /// <summary>Draws the VM's console text and the caption as a PNG; false when the VM is off.</summary>
        public static bool CaptureScreen(string hostName, string vmName, int width, int height, string outputPath, string caption)
        {
            string console = File.ReadAllText(Path.Combine(Folder(vmName), "console"));
            using (var screen = new Bitmap(width, height))
            using (Graphics graphics = Graphics.FromImage(screen))
            {
                graphics.Clear(Color.Black);
                graphics.DrawString(console + Environment.NewLine + caption, SystemFonts.DefaultFont, Brushes.White, 8, 8);
                screen.Save(outputPath, System.Drawing.Imaging.ImageFormat.Png);
            }
            return console != "Off";
        }

        /// <summary>Configuration files (*.vmcx) of a machine of the host folder; its snapshots' ones under Snapshots when asked.</summary>
        public static List<string> GetConfigFiles(string vmName, bool includeSnapshots, string hostName)
        {
            string folder = TorbeRo.Backup.Engine.Status.HyperVHostSession.GetVmFolder(vmName);
            return System.IO.Directory.GetFiles(folder, "*.vmcx", includeSnapshots ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly).ToList();
        }
    }
}
