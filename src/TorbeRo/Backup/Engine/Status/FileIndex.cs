using System;
using TorbeRo.Base.StreamImpl;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// What a backup knows of the stored files: their versions and per-path states. The lookups
    /// read the history database, whose layout belongs to the storage design.
    /// </summary>
    public class FileIndex
    {
        protected FileIndex()
        {
        }

        protected FileIndex(IBackupFileSettings settings, AccountContext context, Guid planId, ICancelable cancel)
        {
            Settings = settings;
            Context = context;
            PlanId = planId;
            Cancel = cancel;
        }

        protected IBackupFileSettings Settings { get; private set; }

        protected AccountContext Context { get; private set; }

        protected Guid PlanId { get; private set; }

        protected ICancelable Cancel { get; private set; }

        /// <summary>The latest recorded version of the path, or null.</summary>
        public virtual FileVersion GetFileVersionByPath(string path)
        {
            PlanHistory.File file = Context.GetDatabase().GetFile(path);
            return file != null && file.Versions.Count > 0 ? file.Versions[file.Versions.Count - 1] : null;
        }

        /// <summary>The history keeps no checksum entries (a version is compared by modify time and size): none is found.</summary>
        public virtual FileChecksumState FindChecksumState(string path)
        {
            return null;
        }

        /// <summary>The recorded file at the local path, dated when it was marked deleted (DateTime.MaxValue: not marked), or null.</summary>
        public virtual FilePathState FindPathState(string path)
        {
            PlanHistory.File file = Context.GetDatabase().GetFile(HistoryComparer.StoredForm(path));
            return file == null ? null : new FilePathState(path, file.DeletedDateUTC ?? DateTime.MaxValue, false, null);
        }

        public virtual void AddRange(List<FilePathState> states, int parentId)
        {
            throw new NotImplementedException();
        }

        /// <summary>Marks the recorded file deleted at the time, or no longer deleted.</summary>
        public virtual void MarkPath(FilePathState state, DateTime backupTime, bool deleted)
        {
            Context.GetDatabase().MarkDeleted(HistoryComparer.StoredForm(state.Path), deleted ? backupTime : (DateTime?)null);
        }

        public virtual void RemoveMark(FilePathState state, int parentId)
        {
            throw new NotImplementedException();
        }

        public virtual void DeleteAllPreviousVersions(FilePathState state, DateTime before)
        {
            throw new NotImplementedException();
        }
    }
}
