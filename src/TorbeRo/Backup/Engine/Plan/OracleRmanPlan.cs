/*
 * Oracle RMAN restore settings: the restore type and a version string. GetSqlVersion returns an
 * empty string when SqlVersion is unset, so callers never get null from it.
 */
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Oracle RMAN restore plan.
    /// </summary>
    public class OracleRmanPlan : BaseRestorePlan
    {
        public RestoreType RestoreType { get; set; }

        public string SqlVersion { get; set; }

        public string GetSqlVersion()
        {
            return SqlVersion ?? string.Empty;
        }
    }
}
