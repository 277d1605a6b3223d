// Stand-in for uploading a restored disk to Azure: the disk becomes a fixed VHD file (sized up to whole MB) in the Azure folder's disks (managed disk) or blobs (page blob only) subfolder.
using System;
using System.IO;
using DiscUtils.Streams;

namespace TorbeRo.Backup.Engine.Status
{
    public class AzureDiskUpload : IDiskImageSource
    {
        private readonly IDiskContent source;
        private readonly AzureRestoreClient client;
        private readonly bool createDisk;
        private readonly bool createVm;

        public AzureDiskUpload(IDiskContent source, AzureRestoreClient client, bool createDisk, bool createVm)
        {
            this.source = source;
            this.client = client;
            this.createDisk = createDisk;
            this.createVm = createVm;
        }

        /// <summary>The uploaded VHD file.</summary>
        public string Path { get; private set; }

        /// <summary>True when the virtual machine is to be built from this disk.</summary>
        public bool CreateVm
        {
            get { return createVm; }
        }

        public override void Write(Stream target)
        {
            SparseStream content = source.Content;
            Path = System.IO.Path.Combine(client.Folder(createDisk ? "disks" : "blobs"), Guid.NewGuid().ToString("N") + ".vhd");
            using (var file = File.Create(Path))
            using (var vhd = DiscUtils.Vhd.Disk.InitializeFixed(file, Ownership.None, (content.Length + 0xFFFFF) & ~0xFFFFFL))
            {
                content.Position = 0;
                content.CopyTo(vhd.Content);
            }
        }
    }
}
