/*
 * Tests the consistency check engine against a file backup kept in a local storage account. BackUp
 * stores two files with a report enabled. NewCheck builds a check plan on the same account and
 * points the static log at it, and Run executes the check. Results are read from PlanStatus and
 * from the check's saved history rows, whose ErrorType and ErrorMessage name each problem file.
 * One test checks an untouched backup; the other damages stored versions first.
 */
using System;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils.Report;
using Xunit;

public class ConsistencyCheckTests
{
    [Fact]
    public void AnIntactBackupChecksClean()
    {
        FileSystemConnection connection;
        string source;
        BackUp(out connection, out source);

        ConsistencyCheckPlan check = NewCheck(connection);
        Assert.True(Run(check));
        PlanStatus status = PlanStatus.Load(check.ID);
        Assert.Equal(ExecutionStatus.Completed, status.Mode);
        Assert.Equal(3, status.FileCount); // the two files and the backup run's report
        Assert.Equal(0, status.FailedFileCount);
        // None of the check's history rows is an error.
        Assert.DoesNotContain(Rows(check), r => r.ErrorType == OperationResult.Error);
    }

    [Fact]
    public void FindsAStoredFileDeletedAndOneChangedInSize()
    {
        FileSystemConnection connection;
        string source;
        BackUp(out connection, out source);
        // The stored tree sits at the source's full path under the root; the leading '/' is
        // trimmed so Path.Combine keeps the root.
        string stored = Path.Combine(connection.RootPath, source.TrimStart('/'));
        // Deletes a.txt's only stored version and makes b.txt's version six bytes longer by
        // appending "longer".
        File.Delete(Directory.GetFiles(Path.Combine(stored, "a.txt")).Single());
        File.AppendAllText(Directory.GetFiles(Path.Combine(stored, "sub", "b.txt")).Single(), "longer");

        ConsistencyCheckPlan check = NewCheck(connection);
        // The two faults make the run return false and end in Warning, with both files counted as
        // failed.
        Assert.False(Run(check));
        PlanStatus status = PlanStatus.Load(check.ID);
        Assert.Equal(ExecutionStatus.Warning, status.Mode);
        Assert.Equal(2, status.FailedFileCount);
        // Error rows are sorted by file name and formatted as "name: message", so both faults are
        // matched in one assertion: a.txt missing, b.txt of the wrong size.
        var errors = Rows(check).Where(r => r.ErrorType == OperationResult.Error).OrderBy(r => r.FileName)
            .Select(r => r.FileName + ": " + r.ErrorMessage).ToArray();
        Assert.Equal(new[]
        {
            source + "/a.txt: " + Resources.error_Missing_file_in_backup_storage,
            source + "/sub/b.txt: " + Resources.error_InconsistencyFound__Details_Size
        }, errors);
        // The size mismatch reports the size the history recorded ("bee"), not the stored one.
        Assert.Equal(3, Rows(check).Single(r => r.ErrorMessage == Resources.error_InconsistencyFound__Details_Size).FileSize);
    }

    private static void BackUp(out FileSystemConnection connection, out string source)
    {
        string folder = Path.Combine(Path.GetTempPath(), "consistency-" + Guid.NewGuid().ToString("N"));
        source = Path.Combine(folder, "source");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        File.WriteAllText(Path.Combine(source, "a.txt"), "first");
        File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "bee");
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "storage") };
        EngineSettings.Instance.Accounts.Add(connection);
        var plan = new Plan { ID = Guid.NewGuid(), Name = "Files", ConnectionID = connection.ID.ToString() };
        plan.Notification.GenerateReport = true;
        plan.Items.Add(new PlanItem(source));
        // The static log file name is set to the backup plan's log before the run; NewCheck later
        // sets it to the check's own log.
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        var worker = new FileBackupWorker(plan);
        worker.SetLicenseBypassed(true);
        Assert.True(worker.Run());
    }

    private static ConsistencyCheckPlan NewCheck(FileSystemConnection connection)
    {
        var check = new ConsistencyCheckPlan { ID = Guid.NewGuid(), Name = "Check", ConnectionID = connection.ID.ToString() };
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(check);
        return check;
    }

    private static bool Run(ConsistencyCheckPlan check)
    {
        var engine = new ConsistencyCheckEngine(check);
        engine.SetLicenseBypassed(true);
        return engine.Run();
    }

    /// <summary>
    /// Reads the saved consistency check history of the check plan, the rows whose file names,
    /// messages and sizes the tests assert.
    /// </summary>
    private static System.Collections.Generic.IList<OperationReport> Rows(ConsistencyCheckPlan check)
    {
        return ErrorReporter.GetHistory(check.ID, OperationTypes.ConsistencyCheck, false, true, false, DateTime.MinValue, null);
    }
}
