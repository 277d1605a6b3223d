// Stand-in for the CBFS mount driver: "mounting" writes each disk as a file into the mount folder; Unmount releases the sources.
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
                using (var file = new FileStream(Path.Combine(mountFolder, disk.Name), FileMode.Create, FileAccess.Write))
                {
                    disk.Content.Position = 0;
                    disk.Content.CopyTo(file);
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
