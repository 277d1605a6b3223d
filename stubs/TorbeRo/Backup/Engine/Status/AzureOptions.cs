// Stand-in for the Azure storage options of the process: keeps the rehydrate priority used to read archived blobs.
namespace TorbeRo.Backup.Engine.Status
{
    public class AzureOptions
    {
        private static readonly AzureOptions instance = new AzureOptions();

        private AzureOptions()
        {
        }

        public static AzureOptions Instance
        {
            get { return instance; }
        }

        /// <summary>The priority of rehydrating archived blobs ("Standard" or "High").</summary>
        public string RehydratePriority { get; set; }
    }
}
