// Stand-in for the notification web service used by restores: reports are delivered to WebServiceOutbox.
using TorbeRo.Backup.Engine.WebService;

namespace TorbeRo.Backup.Engine
{
    public static class NotificationService
    {
        public static bool BackupSQLNotification(BackupNotificationSQLServer notification)
        {
            return WebServiceOutbox.Deliver("SQL", notification);
        }

        public static bool BackupSystemImageNotification(BackupNotificationSystemImage notification)
        {
            return WebServiceOutbox.Deliver("SystemImage", notification);
        }
    }
}
