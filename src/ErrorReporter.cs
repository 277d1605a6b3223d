using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils.Report;

/// <summary>
/// The run's operation history: engines add OperationReports, the reports at the end of the run
/// read them back. Reports are queued and moved to the history on FlushHistory() and b() (close).
/// The history of each plan is kept in the settings folder (history/operations-&lt;planId&gt;.txt,
/// one tab-separated line a report), so a later run -- a restart of the failed files -- reads what
/// earlier runs reported; with no settings folder it stays in the engine process.
/// </summary>
/// <remarks>
/// Twins: Add, AddLog, AddOperationResult, Report, Submit and Send all add a report.
/// </remarks>
public static class ErrorReporter
{
    private static readonly object Sync = new object();
    private static readonly List<OperationReport> Pending = new List<OperationReport>();
    private static readonly List<OperationReport> History = new List<OperationReport>();
    private static BaseConnection connection;
    private static RunStatistics lastRun;
    private static bool open;

    /// <summary>The connection whose history the reports belong to.</summary>
    public static void A(BaseConnection reportConnection)
    {
        lock (Sync)
        {
            connection = reportConnection;
        }
    }

    /// <summary>Records the run's statistics: called at the start with zeros and again at the end.</summary>
    public static void A(Guid planId, PlanStatus status, TimeSpan processorTime, long peakMemory, string planName)
    {
        lock (Sync)
        {
            lastRun = new RunStatistics
            {
                PlanId = planId,
                PlanName = planName,
                Mode = status == null ? ExecutionStatus.None : status.Mode,
                ProcessorTime = processorTime,
                PeakMemory = peakMemory
            };
        }
    }

    public static void Add(OperationReport report)
    {
        if (report == null)
        {
            return;
        }
        lock (Sync)
        {
            if (report.PlanId == Guid.Empty && lastRun != null)
            {
                report.PlanId = lastRun.PlanId;
            }
            Pending.Add(report);
        }
    }

    public static void AddLog(OperationReport report)
    {
        Add(report);
    }

    public static void AddOperationResult(OperationReport report)
    {
        Add(report);
    }

    public static void Report(OperationReport report)
    {
        Add(report);
    }

    public static void Submit(OperationReport report)
    {
        Add(report);
    }

    public static void Send(OperationReport report)
    {
        Add(report);
    }

    public static void ReportSkippedFiles(int count, string message, Guid planId, BaseConnection reportConnection,
        List<string> details, int durationInSeconds)
    {
        AddSummary(count, message, OperationTypes.Upload, planId, reportConnection, details, durationInSeconds);
    }

    public static void ReportTooLongFiles(int count, string message, Guid planId, BaseConnection reportConnection,
        List<string> details, int durationInSeconds)
    {
        AddSummary(count, message, OperationTypes.Upload, planId, reportConnection, details, durationInSeconds);
    }

    public static void ReportDeletion(int count, string message, Guid planId, BaseConnection reportConnection,
        DateTime time, int durationInSeconds)
    {
        OperationReport report = new OperationReport(reportConnection, null, OperationTypes.Delete, message, 0L,
            planId, time, durationInSeconds);
        report.ItemCount = count;
        Add(report);
    }

    /// <summary>Deletions made first because storage ran short.</summary>
    public static void ReportPriorityDeletion(int count, string message, Guid planId, BaseConnection reportConnection,
        DateTime time, int durationInSeconds)
    {
        ReportDeletion(count, message, planId, reportConnection, time, durationInSeconds);
    }

    /// <summary>Opens the history for writing.</summary>
    public static void OpenHistory()
    {
        lock (Sync)
        {
            open = true;
        }
    }

    /// <summary>Moves the queued reports to the history.</summary>
    public static void FlushHistory()
    {
        lock (Sync)
        {
            foreach (var plan in Pending.GroupBy(r => r.PlanId))
            {
                string file = OperationsFile(plan.Key);
                if (file == null)
                {
                    History.AddRange(plan);
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.AppendAllLines(file, plan.Select(ToLine));
            }
            Pending.Clear();
        }
    }

    /// <summary>Flushes and closes the history.</summary>
    public static void b()
    {
        FlushHistory();
        lock (Sync)
        {
            open = false;
        }
    }

    /// <summary>Releases the history cache; the reports themselves stay readable.</summary>
    public static void UnloadHistory()
    {
        FlushHistory();
    }

    /// <summary>
    /// The open history database, or null when the reports are not kept in one; callers then
    /// open the connection's database themselves.
    /// </summary>
    public static object GetDatabaseAccessor()
    {
        return null;
    }

    /// <summary>
    /// Reports of the plan logged since the given UTC time. operationType All takes every kind;
    /// latestPerFile keeps the newest report of each file; then failedOnly keeps the failed ones
    /// (what a restart of the failed files fetches again), else includeFailed=false drops them;
    /// fileName, when set, keeps that file only.
    /// </summary>
    public static IList<OperationReport> GetHistory(Guid planId, OperationTypes operationType, bool failedOnly,
        bool includeFailed, bool latestPerFile, DateTime since, string fileName)
    {
        List<OperationReport> all;
        lock (Sync)
        {
            all = History.Concat(ReadOperations(planId)).Concat(Pending).ToList();
        }
        IEnumerable<OperationReport> result = all.Where(r => r.PlanId == planId
            && (operationType == OperationTypes.All || r.OperationType == operationType)
            && r.OverrideDate >= since.ToUniversalTime()
            && (fileName == null || string.Equals(r.FileName, fileName, StringComparison.OrdinalIgnoreCase)));
        if (latestPerFile)
        {
            result = result.GroupBy(r => r.FileName ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.OrderBy(r => r.OverrideDate).Last());
        }
        if (failedOnly)
        {
            result = result.Where(r => !string.IsNullOrEmpty(r.ErrorMessage));
        }
        else if (!includeFailed)
        {
            result = result.Where(r => string.IsNullOrEmpty(r.ErrorMessage));
        }
        return result.OrderBy(r => r.OverrideDate).ToList();
    }

    public static IList<OperationReport> GetBackedUpFileData(Guid planId, OperationTypes operationType, bool failedOnly,
        bool includeFailed, bool latestPerFile, DateTime since, string fileName)
    {
        return GetHistory(planId, operationType, failedOnly, includeFailed, latestPerFile, since, fileName);
    }

    private static string OperationsFile(Guid planId)
    {
        string folder = EngineSettings.DefaultSettingsFolder;
        return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "history", "operations-" + planId + ".txt");
    }

    private static string ToLine(OperationReport report)
    {
        return string.Join("\t", (int)report.OperationType, report.OverrideDate.Ticks, report.FileSize,
            Clean(report.FileName), Clean(report.ErrorMessage), (int)report.ErrorType, Clean(string.Join("|", report.Artifacts)));
    }

    private static string Clean(string text)
    {
        return (text ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
    }

    private static IEnumerable<OperationReport> ReadOperations(Guid planId)
    {
        string file = OperationsFile(planId);
        if (file == null || !File.Exists(file))
        {
            yield break;
        }
        foreach (string line in File.ReadAllLines(file))
        {
            string[] f = line.Split('\t');
            var report = new OperationReport(connection, f[4].Length == 0 ? null : f[4], (OperationTypes)int.Parse(f[0]),
                f[3].Length == 0 ? null : f[3], long.Parse(f[2]), planId, DateTime.UtcNow, 0)
            {
                OverrideDate = new DateTime(long.Parse(f[1]), DateTimeKind.Utc),
                ErrorType = (OperationResult)int.Parse(f[5])
            };
            report.Artifacts.AddRange(f[6].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
            yield return report;
        }
    }

    private static void AddSummary(int count, string message, OperationTypes operationType, Guid planId,
        BaseConnection reportConnection, List<string> details, int durationInSeconds)
    {
        string detailText = details == null || details.Count == 0
            ? message
            : message + Environment.NewLine + string.Join(Environment.NewLine, details);
        OperationReport report = new OperationReport(reportConnection ?? connection, detailText, operationType,
            string.Empty, 0L, planId, DateTime.UtcNow, durationInSeconds);
        report.ItemCount = count;
        report.ErrorType = OperationResult.Failed;
        Add(report);
    }

    private class RunStatistics
    {
        public Guid PlanId;
        public string PlanName;
        public ExecutionStatus Mode;
        public TimeSpan ProcessorTime;
        public long PeakMemory;
    }
}
