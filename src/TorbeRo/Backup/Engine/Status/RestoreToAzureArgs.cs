/*
 * Plain settable settings for an Azure restore target: the restore kind from the nested enum, plus
 * location, VM size and two instance tags.
 */
namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>The Azure target of a restore plan.</summary>
    public class RestoreToAzureArgs
    {
        public enum AzureRestoreTypeEnum
        {
            FullBackup,
            AzureBlob
        }

        public AzureRestoreTypeEnum AzureRestoreType { get; set; }

        public string Location { get; set; }

        public string VMSize { get; set; }

        public string InstanceNameTag { get; set; }

        public string InstancePlanTag { get; set; }
    }
}
