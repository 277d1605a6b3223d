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

        public virtual FileChecksumState FindChecksumState(string path)
        {
            throw new NotImplementedException();
        }

        public virtual FilePathState FindPathState(string path)
        {
            throw new NotImplementedException();
        }

        public virtual void AddRange(List<FilePathState> states, int parentId)
        {
            throw new NotImplementedException();
        }

        public virtual void MarkPath(FilePathState state, DateTime backupTime, bool deleted)
        {
            throw new NotImplementedException();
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
