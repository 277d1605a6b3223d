// Stand-in for the Azure compute and storage clients of a restore: gives the compute client, the transfer settings and the subfolders of the AzureFolder setting's folder.
using System.IO;

namespace TorbeRo.Backup.Engine.Status
{
    public class AzureRestoreClient
    {
        private readonly ClientConfigFactory configFactory;
        private readonly RestoreToAzureArgs args;
        private readonly CloudTransferSettings settings = new CloudTransferSettings();

        public AzureRestoreClient(ClientConfigFactory configFactory, RestoreToAzureArgs args)
        {
            this.configFactory = configFactory;
            this.args = args;
        }

        public RestoreToAzureArgs Args
        {
            get { return args; }
        }

        /// <summary>A subfolder of the Azure folder (blobs, disks, vms), created when missing.</summary>
        public string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(EngineSettings.Instance.AzureFolder, name)).FullName;
        }

        public AzureComputeClient GetClient()
        {
            return new AzureComputeClient();
        }

        /// <summary>The transfer settings of the client; reconnect is ignored by the stand-in.</summary>
        public CloudTransferSettings GetStorageClient(bool reconnect)
        {
            return settings;
        }
    }
}
