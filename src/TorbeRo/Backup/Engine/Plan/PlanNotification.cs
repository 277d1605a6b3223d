/*
 * Notification settings of a plan: whether to send, only on failure, the subject line and whether
 * to build a report.
 */
namespace TorbeRo.Backup.Engine.Plan
{
    public class PlanNotification
    {
        public bool SendNotification { get; set; }

        public bool OnlyOnFailure { get; set; }

        public string Subject { get; set; }

        public bool GenerateReport { get; set; }
    }
}
