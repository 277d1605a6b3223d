// Stand-in for uploading a restored disk to Google Compute Engine: the disk becomes a raw file in the GCE folder's disks subfolder.
using System;
using System.IO;

namespace TorbeRo.Backup.Engine.Status
{
    public class GceDiskUpload : IDiskImageSource
    {
        private readonly IDiskContent source;
        private readonly GceRestoreClient client;
        private readonly bool injectDrivers;
        private readonly string driversUrl;

        public GceDiskUpload(IDiskContent source, GceRestoreClient client, bool injectDrivers, string driversUrl)
        {
            this.source = source;
            this.client = client;
            this.injectDrivers = injectDrivers;
            this.driversUrl = driversUrl;
        }

        /// <summary>The uploaded raw disk file.</summary>
        public string Path { get; private set; }

        public override void Write(Stream target)
        {
            Path = System.IO.Path.Combine(client.Folder("disks"), Guid.NewGuid().ToString("N") + ".raw");
            using (var file = File.Create(Path))
            {
                var content = source.Content;
                content.Position = 0;
                content.CopyTo(file);
            }
        }
    }
}
