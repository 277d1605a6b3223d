/*
 * Sorts the outcome of each finished BackupItem into counters and flags that later decide a run's
 * final status. Errors from cancellation, aborted requests and one error instance held by
 * BackupServiceHost are ignored, missing files, access denial and a full disk set flags, sharing
 * and lock violations count as transient, and every other error counts as failed and is grouped by
 * exception type. Warnings are logged and counted as failed, while completed or uploaded items on
 * an uninterrupted run are counted with capped logging. Subclasses override HandleOperationResult
 * to take some errors out before this handling.
 */
using System;
using System.Collections.Generic;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine;
using IOException = System.IO.IOException;
using UnauthorizedAccessException = System.UnauthorizedAccessException;
using Marshal = System.Runtime.InteropServices.Marshal;
using TorbeRo.Base.Exceptions;
using FileNotFoundException = System.IO.FileNotFoundException;
using OperationStatus = TorbeRo.Backup.Engine.Cloud.Operation.OperationStatus;

internal class EngineErrorTracker
{
    /// <summary>
    /// Messages are logged while the count is at most 10, so at most 11 are written per kind: the
    /// call that sees count 10 logs, then the count becomes 11 and logging stops.
    /// </summary>
    private const int MaximumMessagesForProcessedFiles = 10;

    /// <summary>
    /// One entry per exception type: the first error of a type stores that item's display name with
    /// Count 1, and later errors of the same type only raise Count.
    /// </summary>
    private readonly Dictionary<Type, NamedValue> _exceptions = new Dictionary<Type, NamedValue>();

    private int _skippedCount;
    private int _retriedCount;
    private int _failedCount;
    private bool _accessDenied;
    private bool _fileNotFound;
    private int _transientIoCount;
    private bool _diskFull;

    public virtual void HandleOperationResult(BackupItem in_operation, EngineInterruptedReason in_reason)
    {
        // Skipped items are checked first and leave every counter unchanged.
        if (in_operation.GetStatus() == OperationStatus.skipped)
            return;

        if (in_operation.GetStatus() == OperationStatus.error)
        {
            if (in_operation.GetError() is OperationCanceledException)
                return;

            if (in_operation.GetError() is RequestAbortedException)
                return;

            // An error that is the same object as the one returned by
            // BackupServiceHost.GetInstance().a() is ignored.
            if (in_operation.GetError() != null && in_operation.GetError() == BackupServiceHost.GetInstance().a())
                return;

            // FileNotFoundException derives from IOException, so it has to be tested before the
            // IOException HRESULT checks below. These flags only record that the case happened,
            // not how often.
            if (in_operation.GetError() is FileNotFoundException)
            {
                FileNotFound = true;
                return;
            }

            if (in_operation.GetError() is UnauthorizedAccessException)
            {
                AccessDenied = true;
                return;
            }

            // Sharing and lock violations are counted separately from failures and do not reach
            // ErrorsByType.
            if (in_operation.GetError() is IOException &&
                (
                    Marshal.GetHRForException(in_operation.GetError()) == -2147024864 /* ERROR_SHARING_VIOLATION */
                    || Marshal.GetHRForException(in_operation.GetError()) == -2147024863 /* ERROR_LOCK_VIOLATION */
                )
            )
            {
                checked
                {
                    TransientIoCount = TransientIoCount + 1;
                }
                return;
            }

            if (in_operation.GetError() is IOException &&
                Marshal.GetHRForException(in_operation.GetError()) == -2147024784 /* ERROR_DISK_FULL */)
            {
                DiskFull = true;
                return;
            }

            // Reached by every other error, including a null error, which is counted as failed but
            // never added to ErrorsByType.
            checked
            {
                FailedCount = FailedCount + 1;
            }

            if (in_operation.GetError() != null)
            {
                if (!_exceptions.ContainsKey(in_operation.GetError().GetType()))
                {
                    _exceptions[in_operation.GetError().GetType()] = new NamedValue
                    {
                        Label = in_operation.GetDisplayName(),
                        Count = 1
                    };
                }
                else
                {
                    NamedValue current = _exceptions[in_operation.GetError().GetType()];
                    checked
                    {
                        current.Count += 1;
                    }
                }
            }
        }
        else if (in_operation.GetStatus() == OperationStatus.warning)
        {
            // The log line gets an empty string in place of the message when the warning carries
            // no error.
            Logger.Warn(LocalizedStrings.Messages.ED(), in_operation.GetStoragePath(), in_operation.GetError() == null ? string.Empty : in_operation.GetError().Message);
            checked
            {
                FailedCount = FailedCount + 1;
            }
        }
        else
        {
            // Completed and uploaded items are counted only when the run was not interrupted; any
            // other status, or an interrupted run, leaves the counters unchanged.
            if (in_operation.GetStatus() == OperationStatus.completed && in_reason == EngineInterruptedReason.None)
            {
                if (RetriedCount <= MaximumMessagesForProcessedFiles)
                {
                    Logger.Error((object)string.Format(LocalizedStrings.Messages.Ed(), in_operation.GetStoragePath()));
                }

                checked
                {
                    RetriedCount = RetriedCount + 1;
                }
                return;
            }

            if (in_operation.GetStatus() == OperationStatus.uploaded && in_reason == EngineInterruptedReason.None)
            {
                if (SkippedCount <= MaximumMessagesForProcessedFiles)
                {
                    Logger.Error((object)string.Format(LocalizedStrings.Messages.EE(), in_operation.GetStoragePath()));
                }

                checked
                {
                    SkippedCount = SkippedCount + 1;
                }
            }
        }
    }

    /// <summary>
    /// Returns the tracker's own dictionary, so a caller sees later updates and any change it makes
    /// affects the tracker.
    /// </summary>
    public Dictionary<Type, NamedValue> ErrorsByType
    {
        get
        {
            return _exceptions;
        }
    }

    public int SkippedCount
    {
        get
        {
            return _skippedCount;
        }
        private set
        {
            _skippedCount = value;
        }
    }

    public int RetriedCount
    {
        get
        {
            return _retriedCount;
        }
        private set
        {
            _retriedCount = value;
        }
    }

    public int FailedCount
    {
        get
        {
            return _failedCount;
        }
        private set
        {
            _failedCount = value;
        }
    }

    public bool AccessDenied
    {
        get
        {
            return _accessDenied;
        }
        private set
        {
            _accessDenied = value;
        }
    }

    public bool FileNotFound
    {
        get
        {
            return _fileNotFound;
        }
        private set
        {
            _fileNotFound = value;
        }
    }

    public int TransientIoCount
    {
        get
        {
            return _transientIoCount;
        }
        private set
        {
            _transientIoCount = value;
        }
    }

    public bool DiskFull
    {
        get
        {
            return _diskFull;
        }
        private set
        {
            _diskFull = value;
        }
    }
}
