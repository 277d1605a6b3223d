// Stand-in for the management service's notification endpoint: each notification is delivered to WebServiceOutbox.
using TorbeRo.Backup.Engine.Plan;
using MbsClient = TorbeRo.Client.SG.MBS;

namespace TorbeRo.Backup.Engine.WebService.MBS
{
    public static class BackupNotification2Proxy
    {
        public static DataDeletingInfo CommonPlanStrated(BackupPlanStartedBase request, RunCancelToken cancel)
        {
            WebServiceOutbox.Deliver("PlanStarted", request);
            // The outbox result is dropped: an empty DataDeletingInfo comes back whether or not
            // the request was written.
            return new DataDeletingInfo();
        }

        public static bool CommonFinishedNotification(MbsClient.BackupNotificationBase notification, RunCancelToken cancel)
        {
            return WebServiceOutbox.Deliver("PlanFinished", notification);
        }

        public static bool BackupFilesNotification(MbsClient.BackupNotificationFiles notification, RunCancelToken cancel)
        {
            return WebServiceOutbox.Deliver("Files", notification);
        }

        public static bool BackupSQLNotification(MbsClient.BackupNotificationSQLServer notification, RunCancelToken cancel)
        {
            return WebServiceOutbox.Deliver("SQL", notification);
        }

        public static bool BackupSystemImageNotification(MbsClient.BackupNotificationSystemImage notification, RunCancelToken cancel)
        {
            return WebServiceOutbox.Deliver("SystemImage", notification);
        }

        public static bool BackupExchangeNotification(MbsClient.BackupNotificationExchangeServer notification, RunCancelToken cancel)
        {
            return WebServiceOutbox.Deliver("Exchange", notification);
        }

        public static bool BackupVMWareNotification(MbsClient.BackupNotificationVMWare notification, RunCancelToken cancel)
        {
            return WebServiceOutbox.Deliver("VMWare", notification);
        }
    }
}
