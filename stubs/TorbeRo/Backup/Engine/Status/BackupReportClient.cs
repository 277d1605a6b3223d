// Stand-in for the SMTP run report: the report fields are collected and each send writes the report as a text file into OutboxFolder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TorbeRo.Backup.Engine.WebService;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Builds the e-mail report of a run. The one-letter setters are the common header fields
    /// (named in the report by what BackupRunner2.BuildReport passes). With no OutboxFolder set
    /// nothing is written.
    /// </summary>
    public class BackupReportClient
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        /// <summary>The folder the SMTP server stand-in delivers to: the engine setting NotificationSettings.OutboxFolder.</summary>
        public static string OutboxFolder
        {
            get { return EngineSettings.Instance.NotificationSettings.OutboxFolder; }
        }

        private void Set(string name, object value)
        {
            fields.RemoveAll(f => f.Key == name);
            fields.Add(new KeyValuePair<string, string>(name, value == null ? string.Empty : value.ToString()));
        }

        public void B(string errorMessage) { Set("Error", errorMessage); }
        public void b(string planName) { Set("Plan", planName); }
        public void C(string computerName) { Set("Computer", computerName); }
        public void c(string bucket) { Set("Bucket", bucket); }
        public void D(string duration) { Set("Duration", duration); }
        public void d(string buildNumber) { Set("Build", buildNumber); }
        public void E(string productAlias) { Set("Product", productAlias); }
        public void e(string preActionCommand) { Set("PreAction", preActionCommand); }
        public void F(string preActionResult) { Set("PreActionResult", preActionResult); }
        public void f(string preActionError) { Set("PreActionError", preActionError); }
        public void G(string postActionCommand) { Set("PostAction", postActionCommand); }
        public void g(string postActionResult) { Set("PostActionResult", postActionResult); }
        public void H(string postActionError) { Set("PostActionError", postActionError); }
        public void h(string costThresholdMessage) { Set("CostThreshold", costThresholdMessage); }
        public void I(string costWarningMessage) { Set("CostWarning", costWarningMessage); }
        public void i(string productId) { Set("ProductID", productId); }
        public void J(string lastRun) { Set("RunOn", lastRun); }
        public void A(bool successful) { Set("Successful", successful); }
        public void j(string subject) { Set("Subject", subject); }
        public void a(bool enabled) { Set("Enabled", enabled); }

        public void SetDelayPurgeFiles(int count) { Set("DelayPurgeFiles", count); }
        public void SetDaysLeftToPurge(int days) { Set("DaysLeftToPurge", days); }

        public bool Send(long filesCopied, long filesFailed, long filesScanned, long filesToBackup,
            long dataCopied, long dataToBackup, long dataScanned, long threads, long daysLeftToDelete, long diffData,
            bool flag1, bool flag2, string text1, string text2, string text3, string text4, string text5, string detailedReportUrl)
        {
            Set("FilesCopied", filesCopied);
            Set("FilesFailed", filesFailed);
            Set("FilesScanned", filesScanned);
            Set("FilesToBackup", filesToBackup);
            Set("DataCopied", dataCopied);
            Set("DataToBackup", dataToBackup);
            Set("DataScanned", dataScanned);
            Set("Threads", threads);
            Set("DaysLeftToDelete", daysLeftToDelete);
            Set("DiffData", diffData);
            Set("Flag1", flag1);
            Set("Flag2", flag2);
            Set("Info1", text1);
            Set("Info2", text2);
            Set("Info3", text3);
            Set("Info4", text4);
            Set("Info5", text5);
            Set("DetailedReportUrl", detailedReportUrl);
            return Write("Files");
        }

        public bool BackupFilesDataNotification(long filesCopied, long filesFailed, long filesScanned, long filesToBackup,
            long dataCopied, long dataToBackup, long dataScanned, long threads, long daysLeftToDelete, long diffData,
            bool flag1, bool flag2, string text1, string text2, string text3, string text4, string text5, string detailedReportUrl)
        {
            return Send(filesCopied, filesFailed, filesScanned, filesToBackup, dataCopied, dataToBackup, dataScanned,
                threads, daysLeftToDelete, diffData, flag1, flag2, text1, text2, text3, text4, text5, detailedReportUrl);
        }

        public bool SendDatabaseReport(string instanceName, string sqlVersion, long scanned, long copied, long failed, IEnumerable<DatabaseBackupResult> results)
        {
            Set("Instance", instanceName);
            Set("SqlVersion", sqlVersion);
            Set("DatabasesScanned", scanned);
            Set("DatabasesCopied", copied);
            Set("DatabasesFailed", failed);
            Set("Databases", results == null ? 0 : results.Count());
            return Write("Database");
        }

        public bool SetBackupSystemImage(string created, SystemImageBackupType type, long originalSize, long compressedSize, bool compressed, bool encrypted, long fileCount)
        {
            Set("Created", created);
            Set("BackupType", type);
            Set("OriginalSize", originalSize);
            Set("CompressedSize", compressedSize);
            Set("Compressed", compressed);
            Set("Encrypted", encrypted);
            Set("FileCount", fileCount);
            return Write("SystemImage");
        }

        public bool A(string hostName, string vmwareVersion, long scanned, long copied, long failed, TorbeRo.Backup.Engine.VMWareVMBackupInfo[] machines)
        {
            Set("Host", hostName);
            Set("VMwareVersion", vmwareVersion);
            Set("MachinesScanned", scanned);
            Set("MachinesCopied", copied);
            Set("MachinesFailed", failed);
            if (machines != null)
            {
                foreach (var machine in machines)
                {
                    Set("Machine " + machine.MachineName, string.Format("{0} {1} {2}", machine.Result, machine.Size, machine.Message));
                }
            }
            return Write("VirtualMachines");
        }

        public bool UploadExchangeResult(string hostName, string exchangeVersion, long scanned, long copied, long failed, IEnumerable<ExchangeDatabaseBackupInfo> databases)
        {
            Set("Host", hostName);
            Set("ExchangeVersion", exchangeVersion);
            Set("DatabasesScanned", scanned);
            Set("DatabasesCopied", copied);
            Set("DatabasesFailed", failed);
            Set("Databases", databases == null ? 0 : databases.Count());
            return Write("Exchange");
        }

        public bool SendBackupORAComplete(BackupNotificationOracleServer notification)
        {
            Set("Database", notification.DatabaseName);
            Set("Instance", notification.InstanceName);
            Set("Version", notification.SqlVersion);
            Set("BackupType", notification.BackupType);
            Set("Size", notification.Size);
            Set("Result", notification.Result);
            return Write("Oracle");
        }

        private bool Write(string kind)
        {
            if (string.IsNullOrEmpty(OutboxFolder))
            {
                return false;
            }
            var text = new StringBuilder();
            foreach (KeyValuePair<string, string> field in fields)
            {
                text.Append(field.Key).Append(": ").AppendLine(field.Value);
            }
            Directory.CreateDirectory(OutboxFolder);
            File.WriteAllText(Path.Combine(OutboxFolder, string.Format("{0:yyyyMMddHHmmssfff}_{1}_{2:N}.txt", DateTime.UtcNow, kind, Guid.NewGuid())), text.ToString());
            return true;
        }
    }
}
