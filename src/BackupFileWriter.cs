using System;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Operation;

/// <summary>
/// An item that writes one file version to the destination and records what was written.
/// </summary>
public class BackupFileWriter : BackupItem, IDisposable
{
    private string _description = string.Empty;

    protected BackupFileWriter()
    {
    }

    protected BackupFileWriter(BaseConnection connection)
        : base(connection)
    {
    }

    public FileVersion FileVersion { get; protected set; }

    public string FullName { get; set; }

    public DateTime ModifiedDateUtc { get; set; }

    public long OriginalSize { get; set; }

    public long UploadedBlocksSize { get; protected set; }

    public string RemoteFileName { get; set; }

    public string CloudLocation { get; set; }

    public string SignedUrlPublic { get; protected set; }

    public string ImportStatus { get; private set; }

    public string StorageName { get; private set; }

    public string DesirableResult { get; set; }

    public string Description
    {
        get { return _description; }
    }

    public OperationStatus UploadStatus
    {
        get { return Status; }
    }

    public FileVersion GetFileVersion()
    {
        return FileVersion;
    }

    public FileVersion GetVersion()
    {
        return GetFileVersion();
    }

    public string GetName()
    {
        return Name;
    }

    public string GetFullName()
    {
        return FullName;
    }

    public long GetSize()
    {
        return FileSize;
    }

    public long GetUploadedBlocksSize()
    {
        return UploadedBlocksSize;
    }

    public string GetSignedUrl()
    {
        return SignedUrlPublic;
    }

    public void SetImportStatus(string importStatus)
    {
        ImportStatus = importStatus;
    }

    public void SetStorageName(string storageName)
    {
        StorageName = storageName;
    }

    public void AppendDescription(string text)
    {
        _description = string.IsNullOrEmpty(_description) ? text : _description + Environment.NewLine + text;
    }

    public virtual void Dispose()
    {
    }
}
