// Stand-in for uploading a restored disk to Google Compute Engine: the disk is written through the GCE stand-in client.
namespace TorbeRo.Backup.Engine.Status
{
    public class DiskUploadTask2 : IDiskImageSource
    {
        private readonly IDiskContent source;
        private readonly GceRestoreClient client;
        private readonly bool injectDrivers;
        private readonly string driversUrl;

        public DiskUploadTask2(IDiskContent source, GceRestoreClient client, bool injectDrivers, string driversUrl)
        {
            this.source = source;
            this.client = client;
            this.injectDrivers = injectDrivers;
            this.driversUrl = driversUrl;
        }
    }
}
