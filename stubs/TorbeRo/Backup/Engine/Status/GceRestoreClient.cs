// Stand-in for the Google Compute Engine client of a restore: gives the compute client, the restore settings and the subfolders of the GceFolder setting's folder.
using System.IO;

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

        /// <summary>A subfolder of the GCE folder (disks, snapshots, instances), created when missing.</summary>
        public string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(EngineSettings.Instance.GceFolder, name)).FullName;
        }

        public GceComputeClient GetClient()
        {
            return new GceComputeClient();
        }
    }
}
