// Stand-in for the management service account API: account data is not available; usage goes to WebServiceOutbox.
using System;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.WebService;
using TorbeRo.Client.SG.MBS;

namespace TorbeRo.Backup.Engine.Status
{
    public static class MBSWebHelper
    {
        public static UpdateAccountResult UpdateAccount(string user, string password, string server, bool updateLimits)
        {
            throw new InvalidOperationException("The management service is not available: no account data.");
        }

        public static string GetAccountIDForNotification(BaseConnection connection)
        {
            return connection == null ? string.Empty : connection.ID.ToString();
        }

        public static string GetBucketForNotification(BaseConnection connection)
        {
            return connection == null ? string.Empty : connection.Bucket;
        }

        public static bool ReportUsage(BaseConnection connection, long uploadedBytes, RunCancelToken cancel)
        {
            var request = new ReportUsageRequest
            {
                AccountID = GetAccountIDForNotification(connection),
                BucketName = GetBucketForNotification(connection),
                BackupPrefix = connection == null ? string.Empty : connection.BackupPath,
                ComputerName = Environment.MachineName,
                UsedSpace = uploadedBytes
            };
            return WebServiceOutbox.Deliver("Usage", request);
        }

        public static TorbeRo.Client.SG.MBS.CloudStorageProvider GetProviderMBS(BaseConnection connection)
        {
            return default(TorbeRo.Client.SG.MBS.CloudStorageProvider);
        }
    }
}
