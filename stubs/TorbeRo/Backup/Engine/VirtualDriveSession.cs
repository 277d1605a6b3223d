// Stand-in for the CBFS mount driver: "mounting" writes each disk as a dynamic VHD file (DiscUtils) into the mount folder; Unmount releases the sources.
using System;
using System.IO;
using DiscUtils.Streams;

namespace TorbeRo.Backup.Engine
{
    public sealed class VirtualDriveSession : IDisposable
    {
        private readonly string mountFolder;
        private readonly VirtualDiskSpec[] disks;
        private bool mounted;

        private VirtualDriveSession(string mountFolder, VirtualDiskSpec[] disks)
        {
            this.mountFolder = mountFolder;
            this.disks = disks;
        }

        public static VirtualDriveSession Create(string mountFolder, VirtualDiskSpec[] disks)
        {
            var session = new VirtualDriveSession(mountFolder, disks);
            session.Mount();
            return session;
        }

        private void Mount()
        {
            Directory.CreateDirectory(mountFolder);
            foreach (VirtualDiskSpec disk in disks)
            {
                using (var file = new FileStream(Path.Combine(mountFolder, disk.Name), FileMode.Create, FileAccess.ReadWrite))
                // At least 1 GB (sparse): DiscUtils 1.0.54 fails to make a differencing disk on a VHD whose block table fits 1 KB (up to 512 MB).
                using (var vhd = DiscUtils.Vhd.Disk.InitializeDynamic(file, Ownership.None, Math.Max(disk.Content.Length, 1L << 30)))
                {
                    disk.Content.Position = 0;
                    SparseStream.Pump(disk.Content, vhd.Content);
                }
            }
            mounted = true;
        }

        public void Unmount()
        {
            if (!mounted)
            {
                return;
            }
            foreach (VirtualDiskSpec disk in disks)
            {
                if (disk.Ownership == Ownership.Dispose)
                {
                    disk.Content.Dispose();
                }
            }
            mounted = false;
        }

        public void Dispose()
        {
            Unmount();
        }
    }
}
