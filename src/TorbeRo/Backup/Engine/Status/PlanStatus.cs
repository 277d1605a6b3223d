using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TorbeRo.Backup.Engine.Status.Error;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The status of one plan run: its mode, description, error, progress and counters. The data
    /// are public read/write properties so that the status can be written with XmlSerializer and
    /// read back after the run: Save writes status/&lt;plan id&gt;.xml in the settings folder, Load reads it.
    /// </summary>
    /// <remarks>
    /// Counters come in two sets: those of the current pass (UploadedFileCount...) and the run
    /// totals (TotalUploadedFileCount...). A continuous plan makes several passes; each pass starts
    /// with ClearCurrentCounters and UpdateTotalCounters adds the pass to the totals.
    /// </remarks>
    [XmlInclude(typeof(CopyStatus))]
    public class PlanStatus
    {
        private static readonly HashSet<ExecutionStatus> FinishedModes = new HashSet<ExecutionStatus>
        {
            ExecutionStatus.None,
            ExecutionStatus.Idle,
            ExecutionStatus.Completed,
            ExecutionStatus.CompletedWarnings,
            ExecutionStatus.CompletedWithErrors,
            ExecutionStatus.Success,
            ExecutionStatus.SuccessWithErrors,
            ExecutionStatus.Warning,
            ExecutionStatus.Error,
            ExecutionStatus.Failed,
            ExecutionStatus.FAILED,
            ExecutionStatus.FailedWithErrors,
            ExecutionStatus.BackupError,
            ExecutionStatus.BackupFailed,
            ExecutionStatus.Canceled,
            ExecutionStatus.Cancelled,
            ExecutionStatus.Stopped,
            ExecutionStatus.Done,
            ExecutionStatus.FinishedSuccessfully,
            ExecutionStatus.FinishedWithErrors,
            ExecutionStatus.Interrupted,
            ExecutionStatus.InterruptedBySchedule,
            ExecutionStatus.WaitingForEnoughSpaceInterrupted,
            ExecutionStatus.backupIsInterrupted,
            ExecutionStatus.backupAasStoppedBecauseOfOtherReason
        };

        private static readonly object fileLock = new object();

        private readonly PassCounters passBase = new PassCounters();
        private TimeSpan elapsedTime;
        private TimeSpan pausedTime;
        private DateTime? pauseStart;

        public PlanStatus()
        {
            LastRunTime = DateTime.Now;
        }

        public PlanStatus(Guid planId)
            : this()
        {
            PlanID = planId;
        }

        public Guid PlanID { get; set; }

        public string PlanFolder { get; set; }

        public ExecutionStatus Mode { get; set; }

        public string Description { get; set; }

        public BaseError Error { get; set; }

        /// <summary>True when the status is written by the engine process itself.</summary>
        public bool EngineMode { get; set; }

        /// <summary>Local time the run started.</summary>
        public DateTime LastRunTime { get; set; }

        /// <summary>Run time without the paused periods; frozen once a final mode is saved.</summary>
        [XmlIgnore]
        public TimeSpan ElapsedTime
        {
            get
            {
                if (!IsRunning)
                {
                    return elapsedTime;
                }
                return DateTime.Now - LastRunTime - PausedTime();
            }
            set
            {
                elapsedTime = value;
            }
        }

        /// <summary>ElapsedTime in ticks: XmlSerializer writes no TimeSpan value.</summary>
        public long ElapsedTimeTicks
        {
            get { return ElapsedTime.Ticks; }
            set { elapsedTime = new TimeSpan(value); }
        }

        [XmlIgnore]
        public TimeSpan TimeLeft { get; set; }

        public long TimeLeftTicks
        {
            get { return TimeLeft.Ticks; }
            set { TimeLeft = new TimeSpan(value); }
        }

        public int Progress { get; set; }

        /// <summary>Bytes per second of the current pass.</summary>
        public long Speed { get; set; }

        /// <summary>When set, Save leaves Speed as the caller set it.</summary>
        public bool NoRecalcSpeedOnUpdate { get; set; }

        public long BytesSent { get; set; }

        public string LastFile { get; set; }

        public string LastFileName { get; set; }

        /// <summary>An image (screenshot) that goes with the description.</summary>
        public byte[] Picture { get; set; }

        public bool SearchFinished { get; set; }

        public bool PauseResumeInProgress { get; set; }

        public List<FileInProgressStatus> SqlFileInProgressCollection { get; set; }

        public bool IsRunning
        {
            get { return !FinishedModes.Contains(Mode); }
        }

        public int RansomwareFileCount { get; set; }

        public bool IsRansomwareDetected
        {
            get { return RansomwareFileCount > 0; }
        }

        public int FilesToDeleteCount { get; set; }

        public int ExistingFilesSkipCount { get; set; }

        public int UploadedDatabaseCount { get; set; }

        public long FailedDataSize { get; set; }

        public int FileCount { get; set; }

        public long DataSize { get; set; }

        public int ScannedFileCount { get; set; }

        public long ScannedFileSize { get; set; }

        public int UploadedFileCount { get; set; }

        public long UploadedFileSize { get; set; }

        public int FailedFileCount { get; set; }

        public int DeletedFileCount { get; set; }

        public int TotalFileCount { get; set; }

        public long TotalDataSize { get; set; }

        public int TotalScannedFileCount { get; set; }

        public long TotalScannedFileSize { get; set; }

        public int TotalUploadedFileCount { get; set; }

        public long TotalUploadedFileSize { get; set; }

        public int TotalFailedFileCount { get; set; }

        public int TotalDeletedFileCount { get; set; }

        public void SetEngineMode()
        {
            EngineMode = true;
        }

        /// <summary>Sets the mode and saves the status.</summary>
        public void Save(ExecutionStatus mode)
        {
            if (IsRunning)
            {
                elapsedTime = ElapsedTime;
            }
            Mode = mode;
            Save();
        }

        /// <summary>Saves the status to the plan's status file; a status of no plan stays in memory.</summary>
        public void Save()
        {
            if (!NoRecalcSpeedOnUpdate)
            {
                double seconds = ElapsedTime.TotalSeconds;
                Speed = seconds >= 1 ? (long)(UploadedFileSize / seconds) : 0L;
            }
            if (PlanID == Guid.Empty)
            {
                return;
            }
            lock (fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FileName(PlanID)));
                using (var stream = File.Create(FileName(PlanID)))
                {
                    new XmlSerializer(typeof(PlanStatus)).Serialize(stream, this);
                }
            }
        }

        /// <summary>The last saved status of the plan, or null when none was saved.</summary>
        public static PlanStatus Load(Guid planId)
        {
            lock (fileLock)
            {
                if (!File.Exists(FileName(planId)))
                {
                    return null;
                }
                using (var stream = File.OpenRead(FileName(planId)))
                {
                    return (PlanStatus)new XmlSerializer(typeof(PlanStatus)).Deserialize(stream);
                }
            }
        }

        private static string FileName(Guid planId)
        {
            return Path.Combine(EngineSettings.DefaultSettingsFolder, "status", planId + ".xml");
        }

        /// <summary>Saves the status even when a save was made a moment ago.</summary>
        public void SaveAlways()
        {
            Save();
        }

        public void SaveAlways(ExecutionStatus mode)
        {
            Save(mode);
        }

        public void StartPauseTimer()
        {
            if (!pauseStart.HasValue)
            {
                pauseStart = DateTime.Now;
            }
        }

        public void StopPauseTimer()
        {
            if (pauseStart.HasValue)
            {
                pausedTime += DateTime.Now - pauseStart.Value;
                pauseStart = null;
            }
        }

        public void ClearCurrentCounters()
        {
            FileCount = 0;
            DataSize = 0;
            FailedDataSize = 0;
            ScannedFileCount = 0;
            ScannedFileSize = 0;
            UploadedFileCount = 0;
            UploadedFileSize = 0;
            FailedFileCount = 0;
            DeletedFileCount = 0;
            passBase.Read(this);
        }

        public void ClearTotalCounters()
        {
            TotalFileCount = 0;
            TotalDataSize = 0;
            TotalScannedFileCount = 0;
            TotalScannedFileSize = 0;
            TotalUploadedFileCount = 0;
            TotalUploadedFileSize = 0;
            TotalFailedFileCount = 0;
            TotalDeletedFileCount = 0;
            passBase.Read(this);
        }

        /// <summary>
        /// Makes each total at least the totals before this pass plus this pass's counter. Calling
        /// it twice in a pass counts the pass once, and a total a caller set higher is kept.
        /// </summary>
        public void UpdateTotalCounters()
        {
            TotalFileCount = Math.Max(TotalFileCount, passBase.FileCount + FileCount);
            TotalDataSize = Math.Max(TotalDataSize, passBase.DataSize + DataSize);
            TotalScannedFileCount = Math.Max(TotalScannedFileCount, passBase.ScannedFileCount + ScannedFileCount);
            TotalScannedFileSize = Math.Max(TotalScannedFileSize, passBase.ScannedFileSize + ScannedFileSize);
            TotalUploadedFileCount = Math.Max(TotalUploadedFileCount, passBase.UploadedFileCount + UploadedFileCount);
            TotalUploadedFileSize = Math.Max(TotalUploadedFileSize, passBase.UploadedFileSize + UploadedFileSize);
            TotalFailedFileCount = Math.Max(TotalFailedFileCount, passBase.FailedFileCount + FailedFileCount);
            TotalDeletedFileCount = Math.Max(TotalDeletedFileCount, passBase.DeletedFileCount + DeletedFileCount);
        }

        private TimeSpan PausedTime()
        {
            return pauseStart.HasValue ? pausedTime + (DateTime.Now - pauseStart.Value) : pausedTime;
        }

        /// <summary>The totals as they were when the current pass began.</summary>
        private class PassCounters
        {
            public int FileCount;
            public long DataSize;
            public int ScannedFileCount;
            public long ScannedFileSize;
            public int UploadedFileCount;
            public long UploadedFileSize;
            public int FailedFileCount;
            public int DeletedFileCount;

            public void Read(PlanStatus status)
            {
                FileCount = status.TotalFileCount;
                DataSize = status.TotalDataSize;
                ScannedFileCount = status.TotalScannedFileCount;
                ScannedFileSize = status.TotalScannedFileSize;
                UploadedFileCount = status.TotalUploadedFileCount;
                UploadedFileSize = status.TotalUploadedFileSize;
                FailedFileCount = status.TotalFailedFileCount;
                DeletedFileCount = status.TotalDeletedFileCount;
            }
        }
    }
}
