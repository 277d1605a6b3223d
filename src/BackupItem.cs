using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Operation;
using TorbeRo.Backup.Engine.Status;

/// <summary>
/// One unit of work of a backup or restore queue (an upload, a download, a delete...): its
/// destination connection, its result status and the error that ended it.
/// </summary>
public abstract class BackupItem : IJob
{
    private readonly ManualResetEvent _completed = new ManualResetEvent(false);

    protected BackupItem()
    {
        Status = OperationStatus.Pending;
    }

    protected BackupItem(BaseConnection connection)
        : this()
    {
        Connection = connection;
    }

    public BaseConnection Connection { get; protected set; }

    public string Name { get; set; }

    public string Path
    {
        get { return Name; }
        set { Name = value; }
    }

    public string HistoryPath { get; set; }

    public long FileSize { get; set; }

    public DateTime BackupTime { get; set; }

    public OperationStatus Status { get; set; }

    public OperationStatus OperationStatus
    {
        get { return Status; }
        set { Status = value; }
    }

    public string StatusDescription { get; set; }

    public Exception Error { get; protected set; }

    public bool IsCompleted
    {
        get { return _completed.WaitOne(0); }
    }

    public BaseConnection GetConnection()
    {
        return Connection;
    }

    public OperationStatus GetStatus()
    {
        return Status;
    }

    public OperationStatus GetOperationResult()
    {
        return Status;
    }

    public Exception GetError()
    {
        return Error;
    }

    public void SetError(Exception error)
    {
        Error = error;
        if (error != null && string.IsNullOrEmpty(StatusDescription))
        {
            StatusDescription = error.Message;
        }
    }

    /// <summary>The item's storage path, used in logs.</summary>
    public string GetStoragePath()
    {
        return HistoryPath ?? Name;
    }

    /// <summary>The item's display label.</summary>
    public string GetDisplayName()
    {
        return Name ?? HistoryPath;
    }

    public virtual string GetUploadFilePath()
    {
        return HistoryPath;
    }

    public virtual long GetUploadFileSize()
    {
        return FileSize;
    }

    /// <summary>Does the item's work; job classes override it. The queue runs it once.</summary>
    public virtual void Execute()
    {
        throw new NotImplementedException();
    }

    /// <summary>Sets the final status and releases the waiters.</summary>
    public void Complete(OperationStatus status, Exception error = null)
    {
        Status = status;
        if (error != null)
        {
            SetError(error);
        }
        _completed.Set();
    }

    public bool Wait(int timeoutMs)
    {
        return _completed.WaitOne(timeoutMs);
    }

    /// <summary>Waits until every item completed, checking every pollMs milliseconds.</summary>
    public static void WaitForCompletion(IEnumerable<BackupItem> items, int pollMs, CancellationState cancellation)
    {
        List<BackupItem> pending = items.Where(i => i != null).ToList();
        while (pending.Count > 0)
        {
            pending[0].Wait(pollMs);
            pending.RemoveAll(i => i.IsCompleted);
        }
    }
}
