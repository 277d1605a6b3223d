// Stand-in for the notification web service client: each report is delivered to WebServiceOutbox.
namespace TorbeRo.Backup.Engine.WebService
{
    public class Notification2
    {
        /// <summary>
        /// False here only means the outbox had no Folder or could not write the file; it is not a
        /// reply from the notification service.
        /// </summary>
        public bool BackupFilesNotification(BackupNotificationFiles notification)
        {
            return WebServiceOutbox.Deliver("Files", notification);
        }

        public bool BackupSystemImageNotification(BackupNotificationSystemImage notification)
        {
            return WebServiceOutbox.Deliver("SystemImage", notification);
        }

        public bool BackupExchangeNotification(BackupNotificationExchangeServer notification)
        {
            return WebServiceOutbox.Deliver("Exchange", notification);
        }

        public bool BackupSQLNotification(BackupNotificationSQLServer notification)
        {
            return WebServiceOutbox.Deliver("SQL", notification);
        }

        public bool BackupORANotification(BackupNotificationOracleServer notification)
        {
            return WebServiceOutbox.Deliver("Oracle", notification);
        }

        public bool BackupVMWareNotification(BackupNotificationVMWare notification)
        {
            return WebServiceOutbox.Deliver("VMWare", notification);
        }
    }
}
