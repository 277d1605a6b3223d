using System;
using System.Collections.Generic;
using System.IO;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Uploads one stream (disk boot record, volume image or sector bitmap) at block level, as a
    /// full version or as the blocks changed since the previous version.
    /// </summary>
    public class BlockLevelVersionItem : BackupFileWriter
    {
        private readonly HistoryDatabase counter;
        private readonly string historyPath;
        private readonly Stream source;
        private readonly DateTime creationDateUtc;
        private readonly BaseConnection connection;
        private readonly BackupFileSettings settings;
        private readonly long? previousVersionId;
        private readonly bool fullUpload;
        private readonly bool syntheticEnabled;
        private readonly bool syntheticSupported;
        private readonly long blockSize;
        private readonly Dictionary<long, long> changedAreas;

        private EventHandler<SyntheticSizeEventArgs> usingSynthetic;
        private EventHandler<EventArgs> missingFiles;
        private EventHandler<EventArgs> syntheticNotSupported;
        private FileVersion uploadedVersion;
        private bool notUploaded;

        public BlockLevelVersionItem(HistoryDatabase counter, string historyPath, Stream source, DateTime creationDateUtc, BaseConnection connection, BackupFileSettings settings, long? previousVersionId, bool fullUpload, bool syntheticEnabled, bool syntheticSupported, long blockSize, Dictionary<long, long> changedAreas)
        {
            this.counter = counter;
            this.historyPath = historyPath;
            this.source = source;
            this.creationDateUtc = creationDateUtc;
            this.connection = connection;
            this.settings = settings;
            this.previousVersionId = previousVersionId;
            this.fullUpload = fullUpload;
            this.syntheticEnabled = syntheticEnabled;
            this.syntheticSupported = syntheticSupported;
            this.blockSize = blockSize;
            this.changedAreas = changedAreas;
        }

        public event EventHandler WaitRequested;

        public void AddUsingSyntheticHandler(EventHandler<SyntheticSizeEventArgs> handler)
        {
            usingSynthetic += handler;
        }

        public void AddMissingFilesHandler(EventHandler<EventArgs> handler)
        {
            missingFiles += handler;
        }

        public void AddSyntheticNotSupportedHandler(EventHandler<EventArgs> handler)
        {
            syntheticNotSupported += handler;
        }

        /// <summary>True when no version was recorded for this item.</summary>
        public bool h()
        {
            return notUploaded || uploadedVersion == null;
        }

        /// <summary>The version recorded by the upload.</summary>
        public FileVersion I()
        {
            return uploadedVersion;
        }
    }
}
