using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The mode the engine runs in and what the licence grants. Managed (web-service) mode is set
    /// by A(bool). Editions, features, space and quotas come from the licence server; the
    /// remaining members describe this build and system.
    /// </summary>
    public static class EnvironmentInfo
    {
        private static bool managedMode;

        /// <summary>True in managed (web-service) mode.</summary>
        public static bool ad()
        {
            return managedMode;
        }

        public static void A(bool managed)
        {
            managedMode = managed;
        }

        public static bool IsManagedMode()
        {
            return managedMode;
        }

        public static bool MBSMode
        {
            get { return managedMode; }
        }

        /// <summary>Runs through the management gateway, i.e. in managed mode.</summary>
        public static bool IsGatewayMode()
        {
            return managedMode;
        }

        /// <summary>Deduplication is a licensed feature.</summary>
        public static bool T()
        {
            return Granted("use deduplication");
        }

        public static bool IsDedupEnabled
        {
            get { return T(); }
        }

        public static bool UseDedupApi
        {
            get { return T(); }
        }

        /// <summary>Notifications may go through the SMTP server of the settings.</summary>
        public static bool R()
        {
            return true;
        }

        /// <summary>Pre and post actions of a plan may run.</summary>
        public static bool r()
        {
            return true;
        }

        /// <summary>The engine installs updates by itself; it does not (see <see cref="Tf"/>).</summary>
        public static bool g()
        {
            return false;
        }

        /// <summary>The licence is of the server edition.</summary>
        public static bool v()
        {
            return Granted("use the server edition");
        }

        /// <summary>The licence is of the ultimate edition.</summary>
        public static bool aE()
        {
            return Granted("use the ultimate edition");
        }

        public static bool IsEnterpriseEdition
        {
            get { return Granted("use the enterprise edition"); }
        }

        /// <summary>Licensed space on cloud storage, in bytes; long.MaxValue would mean no limit.</summary>
        public static long av()
        {
            return LicenseServer.GrantedSpace("cloud");
        }

        /// <summary>Licensed space on local and network disks, in bytes.</summary>
        public static long aV()
        {
            return LicenseServer.GrantedSpace("local");
        }

        /// <summary>Licensed space on Glacier, in bytes.</summary>
        public static long aW()
        {
            return LicenseServer.GrantedSpace("glacier");
        }

        public static bool IsThrottlingEnabled()
        {
            return Granted("limit bandwidth");
        }

        public static bool IsImportEnabled()
        {
            return Granted("import data from a shipped disk");
        }

        public static bool IsReportingEnabled()
        {
            return Granted("send detailed reports");
        }

        /// <summary>Restores count against the restore quota of the licence: the managed mode's account limit, the only mode that loads Limits.</summary>
        public static bool IsRestoreLimited()
        {
            return ad() && !Granted("restore without a quota");
        }

        /// <summary>The restore quota check under the name RestoreExecutor uses: IsRestoreLimited.</summary>
        public static bool IsRestoreQuotaEnabled
        {
            get { return IsRestoreLimited(); }
        }

        /// <summary>The account is one of the Google storage accounts of the web service; none without it.</summary>
        public static bool IsGoogleAccount()
        {
            return false;
        }

        /// <summary>Backups are split into 2 GB parts for the account; only such web-service accounts do.</summary>
        public static bool Is2GigBackupType()
        {
            return false;
        }

        /// <summary>The storage of database and Exchange plans is the provider's own (web-service) storage.</summary>
        public static bool IsMsSqlOrExchangePlan()
        {
            return managedMode;
        }

        public static bool TargetIsMicrosoft()
        {
            return managedMode;
        }

        public static bool IsWindows8AndHigher()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 2);
        }

        private static bool Granted(string what)
        {
            string message;
            return LicenseServer.Request(what, out message);
        }
    }
}
