// Stand-in for the Amazon EC2 client factory: gives the EC2 stand-in API client, its connection and transfer settings.
namespace TorbeRo.Backup.Engine.Status
{
    public class Ec2Client
    {
        private readonly ClientConfigFactory configFactory;
        private readonly RestoreToEC2Args args;
        private readonly CloudTransferSettings settings = new CloudTransferSettings();
        private Ec2ApiClient apiClient;

        public Ec2Client(ClientConfigFactory configFactory, RestoreToEC2Args args)
        {
            this.configFactory = configFactory;
            this.args = args;
        }

        /// <summary>The EC2 target the client works with.</summary>
        public RestoreToEC2Args Config
        {
            get { return args; }
        }

        public Ec2ApiClient CreateApiClient()
        {
            if (apiClient == null)
            {
                apiClient = new Ec2ApiClient();
            }
            return apiClient;
        }

        public Ec2ConnectionBuilder GetEndpointBuilder()
        {
            return new Ec2ConnectionBuilder().SetRegionName(args == null ? null : args.RegionName);
        }

        /// <summary>The transfer settings of the client; reconnect is ignored by the stand-in.</summary>
        public CloudTransferSettings GetSettings(bool reconnect)
        {
            return settings;
        }

        public CloudTransferSettings GetS3OutputStream(bool reconnect)
        {
            return GetSettings(reconnect);
        }
    }
}
