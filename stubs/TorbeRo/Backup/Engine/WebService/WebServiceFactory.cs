// Stand-in for the web service client factory: hands out the outbox-backed notification client.
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.WebService
{
    public class WebServiceFactory
    {
        public static Notification2 GetNotification()
        {
            return new Notification2();
        }

        /// <summary>
        /// The real factory adds the account credentials; the outbox needs none.
        /// </summary>
        public static void SetUserAuthInfo(ReportUsageRequest request)
        {
        }
    }
}
