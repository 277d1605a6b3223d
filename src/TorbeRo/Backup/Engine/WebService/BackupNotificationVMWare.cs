/*
 * Report of a VMware backup run: per-machine results, host name and version, and copied, failed
 * and scanned counts under database names.
 */
namespace TorbeRo.Backup.Engine.WebService
{
    public class BackupNotificationVMWare : BackupNotificationBase
    {
        public TorbeRo.Backup.Engine.VMWareVMBackupInfo[] Machines { get; set; }

        public string HostName { get; set; }

        public int DatabasesCopied { get; set; }

        public int DatabasesFailed { get; set; }

        public int DatabasesScanned { get; set; }

        public string VMWareVersion { get; set; }

        public bool SendNotificationToEndUser { get; set; }
    }
}
