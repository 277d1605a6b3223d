using TorbeRo.Backup.Engine.WebService;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// How licence and reporting failures are treated. No licence failure is tolerated (k()); the
    /// licence comes from the licence server, not from the web service (b()).
    /// </summary>
    public static class ErrorPolicy
    {
        public static bool k()
        {
            return false;
        }

        public static bool b()
        {
            return false;
        }

        /// <summary>Managed-mode licence check of an account; a refusal throws EndUserException.</summary>
        public static CheckLicenseResponse a(string user, string password)
        {
            string message;
            if (!LicenseServer.Request("run a plan for account " + user, out message))
            {
                throw new EndUserException(0, message);
            }
            return new CheckLicenseResponse();
        }

        /// <summary>Errors of a run are written to its history; they are not suppressed.</summary>
        public static bool IsSuppressed()
        {
            return false;
        }

        public static bool IsReportErrorIgnored()
        {
            return false;
        }
    }
}
