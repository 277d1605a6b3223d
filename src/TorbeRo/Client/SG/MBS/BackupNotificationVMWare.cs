/*
 * Notification for a VM run; the Databases counts hold machine counts, and the scanned count also
 * includes machines that were not found.
 */
namespace TorbeRo.Client.SG.MBS
{
    public class BackupNotificationVMWare : BackupNotificationBase
    {
        public VMWareVMBackupInfo[] Machines { get; set; }

        public string HostName { get; set; }

        public int DatabasesCopied { get; set; }

        public int DatabasesFailed { get; set; }

        public int DatabasesScanned { get; set; }

        public string VMWareVersion { get; set; }
    }
}
