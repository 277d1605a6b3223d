// Stand-in for the end-user web service: usage reports are delivered to WebServiceOutbox.
using TorbeRo.Backup.Engine.WebService;

namespace TorbeRo.Backup.Engine.Status
{
    public static class EndUserProxy
    {
        public static bool ReportUsageStat(ReportUsageRequest request, RunCancelToken cancel)
        {
            return WebServiceOutbox.Deliver("Usage", request);
        }
    }
}
