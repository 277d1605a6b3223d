using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Operation;
using TorbeRo.Backup.Engine.Utils.Report;

/// <summary>
/// One line of a plan's operation history: what was done to which file, with which result, and
/// the error text when it failed. ErrorReporter collects them; the run reports read them back.
/// </summary>
public class OperationReport
{
    public OperationReport(BaseConnection reportSettings, string errorText, OperationTypes operationType,
        string file, long dataSize, Guid planID, DateTime eventTime, int durationInSeconds)
    {
        Connection = reportSettings;
        ErrorMessage = errorText;
        OperationType = operationType;
        FileName = file;
        FileSize = dataSize;
        PlanId = planID;
        ModifiedDate = eventTime;
        DurationInSeconds = durationInSeconds;
        OverrideDate = DateTime.UtcNow;
        ErrorType = string.IsNullOrEmpty(errorText) ? OperationResult.Success : OperationResult.Error;
        Artifacts = new List<string>();
    }

    /// <summary>A report about a file known by its history id and previous name; without a result
    /// it is an error when errorText is given.</summary>
    public OperationReport(BaseConnection reportSettings, string errorText, OperationTypes operationType,
        string oldFile, string file, Guid planID, long fileId, int durationInSeconds, OperationResult? result = null)
        : this(reportSettings, errorText, operationType, file, 0L, planID, DateTime.UtcNow, durationInSeconds)
    {
        OldFileName = oldFile;
        FileId = fileId;
        if (result.HasValue)
        {
            ErrorType = result.Value;
        }
    }

    /// <summary>The report of a queue item: a deletion for a DeleteOperation, an upload otherwise.</summary>
    public OperationReport(BackupItem item)
        : this(item, item.GetError() != null ? item.GetError().Message : null)
    {
    }

    public OperationReport(BackupItem item, string errorText)
        : this(item.GetConnection(), errorText, item is DeleteOperation ? OperationTypes.Delete : OperationTypes.Upload,
            item.HistoryPath ?? item.Name, item.FileSize, Guid.Empty, item.BackupTime, 0)
    {
        if (item.GetStatus() == OperationStatus.Failed || item.GetStatus() == OperationStatus.Error)
        {
            ErrorType = OperationResult.Failed;
        }
    }

    public BaseConnection Connection { get; private set; }

    public Guid PlanId { get; set; }

    public OperationTypes OperationType { get; private set; }

    public string FileName { get; private set; }

    public string OldFileName { get; private set; }

    public long FileId { get; private set; }

    public long FileSize { get; private set; }

    /// <summary>Number of files a summary report stands for.</summary>
    public int ItemCount { get; set; }

    /// <summary>The file's own time (modification or backup time) given at creation.</summary>
    public DateTime ModifiedDate { get; private set; }

    /// <summary>UTC time the report is logged at; creation time unless set.</summary>
    public DateTime OverrideDate { get; set; }

    public int DurationInSeconds { get; private set; }

    public string ErrorMessage { get; private set; }

    public OperationResult ErrorType { get; set; }

    /// <summary>Names of files stored with the report (e.g. a screenshot archive).</summary>
    public List<string> Artifacts { get; private set; }

    public void AddArtifact(string fileName)
    {
        Artifacts.Add(fileName);
    }

    public void SetResult(OperationResult result)
    {
        ErrorType = result;
    }

    public string GetError()
    {
        return ErrorMessage;
    }

    public string GetFilePath()
    {
        return FileName;
    }

    public long GetFileSize()
    {
        return FileSize;
    }

    public OperationTypes GetOperation()
    {
        return OperationType;
    }

    /// <summary>Id of the report's connection in the history database.</summary>
    public int GetConnectionId()
    {
        throw new NotImplementedException();
    }
}
