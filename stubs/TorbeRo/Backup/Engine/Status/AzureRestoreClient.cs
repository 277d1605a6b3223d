// Stand-in for the Azure compute and storage clients of a restore: gives the compute client and the transfer settings.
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

        public AzureComputeClient GetClient()
        {
            return new AzureComputeClient();
        }

        /// <summary>The transfer settings of the client; reconnect is ignored by the stand-in.</summary>
        public CloudTransferSettings GetStorageClient(bool reconnect)
        {
            return settings;
        }

        public CloudTransferSettings GetConnect(bool reconnect)
        {
            return GetStorageClient(reconnect);
        }
    }
}
