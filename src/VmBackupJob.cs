/*
 * Base for virtual machine backup jobs. It holds the backup record and maps each BackupFileWriter
 * to the VMFile entry that AddFileEntry adds to that record. Before serializing,
 * UpdateFileVersions and UpdateSizes copy each writer's state into its entry. Finished status and
 * the result message come from the error message and the writer statuses. Dispose deletes the
 * tracked temp files and disposes every writer. Subclasses must call SetBackupData in their
 * constructor, because most members dereference GetBackupData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.BackupBrowser.VM;
using TorbeRo.Backup.Engine.Cloud.Operation;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.VM;

internal abstract class VmBackupJob : IDisposable
{
    /// <summary>
    /// Maps each writer to the VMFile entry it feeds. Adding the same writer twice makes
    /// Dictionary.Add throw ArgumentException.
    /// </summary>
    private readonly Dictionary<BackupFileWriter, VMFile> files;
    protected readonly List<string> tempFiles = new List<string>();

    protected VmBackupJob()
    {
        files = new Dictionary<BackupFileWriter, VMFile>();
    }

    /// <summary>
    /// Returns empty when finished, and otherwise the error message if there is one. Failing that,
    /// it returns the display name of the first writer not marked Failed, or empty when there is
    /// none.
    /// </summary>
    public string GetResultMessage()
    {
        if (AreAllFilesFinished())
        {
            return string.Empty;
        }

        if (!string.IsNullOrEmpty(GetErrorMessage()))
        {
            return GetErrorMessage();
        }

        BackupFileWriter writer = files.Keys.FirstOrDefault(file => file.GetStatus() != OperationStatus.Failed);
        return writer == null ? string.Empty : writer.GetDisplayName();
    }

    protected void UpdateSizes()
    {
        // The totals are reset first so that repeated calls do not accumulate. For example,
        // entries of 100 and 50 bytes give a CompressedSize of 150. Size is re-read from each
        // writer, while OriginalSize is the value stored when the entry was added.
        GetBackupData().OriginalSize = 0;
        GetBackupData().CompressedSize = 0;

        foreach (KeyValuePair<BackupFileWriter, VMFile> entry in files)
        {
            entry.Value.Size = entry.Key.GetSize();
            GetBackupData().OriginalSize += entry.Value.OriginalSize;
            GetBackupData().CompressedSize += entry.Value.Size;
        }
    }

    public void UpdateFileVersions()
    {
        foreach (KeyValuePair<BackupFileWriter, VMFile> entry in files)
        {
            // Only writers that are also BlockLevelVersionItem carry version data; all other
            // writers are skipped.
            var versionItem = entry.Key as BlockLevelVersionItem;
            if (versionItem != null)
            {
                // Version data is copied only when a version was recorded; otherwise the record
                // keeps its earlier values.
                if (!versionItem.HasNoVersion())
                {
                    entry.Value.FileVersionID = versionItem.GetUploadedVersion().DBId;
                    entry.Value.DateModifiedUTC = versionItem.GetUploadedVersion().ModifyDateUTC;
                    // A null full-version flag is recorded as false.
                    entry.Value.IsFull = versionItem.GetUploadedVersion().IsBlockLevelFullVersion.GetValueOrDefault();
                }
            }
        }
    }

    public void AddFileEntry(BackupFileWriter writer, VMFileType fileType)
    {
        var vmFile = new VMFile();
        vmFile.DateModifiedUTC = writer.ModifiedDateUtc;
        vmFile.Size = writer.GetSize();
        vmFile.OriginalSize = writer.OriginalSize;
        vmFile.HistoryPath = writer.GetStoragePath();
        vmFile.VMFileType = fileType;
        GetBackupData().AddFile(vmFile);
        files.Add(writer, vmFile);
    }

    /// <summary>
    /// True only with at least one file, no error message, and no writer failed; an empty job is
    /// never finished.
    /// </summary>
    public bool AreAllFilesFinished()
    {
        lock (files)
        {
            return files.Count != 0 && string.IsNullOrEmpty(GetErrorMessage()) && files.All(entry => entry.Key.GetStatus() != OperationStatus.Failed);
        }
    }

    public void Dispose()
    {
        // A failed deletion is logged, and the loop goes on to the remaining files.
        foreach (string tempFile in tempFiles)
            try
            {
                DiskFileManager.DeleteFile(tempFile);
            }
            catch (Exception ex)
            {
                Logger.Error(LocalizedStrings.Messages.Dj(), ex);
            }
        // Writers are disposed concurrently. tempFiles is then emptied, so a later Dispose has no
        // temp files to delete.
        Parallel.ForEach(files.Keys, writer => writer.Dispose());
        tempFiles.Clear();
    }

    public abstract string SerializeToFile();

    /// <summary>
    /// Returns null until a subclass has called SetBackupData.
    /// </summary>
    public BaseVMBackupData GetBackupData()
    {
        return backupData;
    }

    protected void SetBackupData(BaseVMBackupData data)
    {
        backupData = data;
    }

    private BaseVMBackupData backupData;
    private string errorMessage;

    public string GetErrorMessage()
    {
        return errorMessage;
    }

    public void SetErrorMessage(string message)
    {
        errorMessage = message;
    }
}
