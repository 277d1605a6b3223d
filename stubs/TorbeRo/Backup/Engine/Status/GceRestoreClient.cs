// Stand-in for the Google Compute Engine client of a restore: gives the compute client and the restore settings.
namespace TorbeRo.Backup.Engine.Status
{
    public class GceRestoreClient
    {
        private readonly ClientConfigFactory configFactory;
        private readonly RestoreToGCEArgs args;

        public GceRestoreClient(ClientConfigFactory configFactory, RestoreToGCEArgs args)
        {
            this.configFactory = configFactory;
            this.args = args;
        }

        /// <summary>The restore settings the client works with.</summary>
        public RestoreToGCEArgs Config
        {
            get { return args; }
        }

        public RestoreToGCEArgs BNQ
        {
            get { return Config; }
        }

        public GceComputeClient GetClient()
        {
            return new GceComputeClient();
        }
    }
}
