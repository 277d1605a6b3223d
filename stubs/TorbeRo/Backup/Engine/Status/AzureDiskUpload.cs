// Stand-in for uploading a restored disk to Azure (a page blob, optionally a managed disk): the disk goes through the Azure stand-in client.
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
    }
}
