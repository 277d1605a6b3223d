// Stand-in for uploading a restored disk to Amazon EC2 (as a volume snapshot or an import image): the disk goes through the EC2 stand-in client.
using System.IO;

namespace TorbeRo.Backup.Engine.Status
{
    public class Ec2DiskUpload : IDiskImageSource
    {
        private readonly IDiskContent source;
        private readonly Ec2Client client;
        private readonly bool createInstance;
        private readonly bool injectDrivers;

        /// <summary>
        /// createInstance: the disk is part of a machine to build (not a lone volume or image);
        /// injectDrivers: EC2 drivers are added to the system disk.
        /// </summary>
        public Ec2DiskUpload(IDiskContent source, Ec2Client client, bool createInstance, bool injectDrivers)
        {
            this.source = source;
            this.client = client;
            this.createInstance = createInstance;
            this.injectDrivers = injectDrivers;
        }

        /// <summary>The snapshot the uploaded disk became.</summary>
        public string SnapshotId { get; private set; }

        /// <summary>True when the disk is part of a machine to build.</summary>
        public bool CreateInstance
        {
            get { return createInstance; }
        }

        public override void Write(Stream target)
        {
            SnapshotId = client.CreateApiClient().ImportSnapshot(source.Content, null, "Uploaded disk");
        }
    }
}
