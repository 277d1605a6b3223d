using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Operation;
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
            : base(connection)
        {
            Name = FullName = HistoryPath = historyPath;
            BackupTime = creationDateUtc;
            FileSize = source.Length;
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
            this.blockSize = blockSize > 0 ? blockSize : 1024 * 1024;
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

        /// <summary>
        /// Stores a version file: source length, block size, block count, a full flag and the MD5 of
        /// every block, then (index, bytes) of each block whose MD5 differs from the previous
        /// version's (all blocks for a full version).
        /// </summary>
        public override void Execute()
        {
            byte[][] previous = null;
            FileVersion before = fullUpload ? null : counter.GetVersion(previousVersionId);
            if (before != null)
            {
                using (var reader = new BinaryReader(connection.OpenStoredVersion(before.CloudPath)))
                {
                    previous = ReadHeader(reader, out _, out _, out _);
                }
            }
            int count = (int)((source.Length + blockSize - 1) / blockSize);
            var hashes = new byte[count][];
            var buffer = new byte[blockSize];
            var changed = new List<int>();
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                source.Position = 0;
                for (int i = 0; i < count; i++)
                {
                    hashes[i] = md5.ComputeHash(buffer, 0, ReadBlock(source, buffer));
                    if (previous == null || previous.Length != count || !StructuralComparisons.StructuralEqualityComparer.Equals(previous[i], hashes[i]))
                    {
                        changed.Add(i);
                    }
                }
            }
            string temp = System.IO.Path.GetTempFileName();
            try
            {
                using (var writer = new BinaryWriter(System.IO.File.Create(temp)))
                {
                    writer.Write(source.Length);
                    writer.Write(blockSize);
                    writer.Write(count);
                    writer.Write(previous == null);
                    Array.ForEach(hashes, writer.Write);
                    foreach (int i in changed)
                    {
                        source.Position = i * blockSize;
                        writer.Write(i);
                        writer.Write(buffer, 0, ReadBlock(source, buffer));
                    }
                }
                UploadedBlocksSize = changed.Count * blockSize;
                FileSize = OriginalSize = source.Length;
                FileVersion = uploadedVersion = new FileVersion
                {
                    HistoryPath = HistoryPath,
                    ModifyDateUTC = creationDateUtc,
                    BackupDateUTC = creationDateUtc,
                    OriginalSize = source.Length,
                    CloudPath = connection.StoreVersion(temp, HistoryPath, creationDateUtc),
                    IsBlockLevelFullVersion = previous == null
                };
                uploadedVersion.CompressedSize = new FileInfo(connection.GetCloudDestinationFolder(uploadedVersion.CloudPath)).Length;
                counter.AddVersion(uploadedVersion);
                // Block-level items report Succeed, which the disk-image run checks before writing its metadata.
                Complete(OperationStatus.Succeed);
            }
            finally
            {
                System.IO.File.Delete(temp);
            }
        }

        /// <summary>Writes the content of a stored version: the blocks of the last full version up to it, each replaced by later ones.</summary>
        public static void Restore(BaseConnection connection, IList<FileVersion> versions, FileVersion version, Stream target)
        {
            int last = versions.IndexOf(versions.First(v => v.DBId == version.DBId));
            using (var stream = new BlockLevelStream(connection, versions.Take(last + 1).Select(v => v.CloudPath).ToList()))
            {
                stream.CopyTo(target);
            }
        }

        internal static byte[][] ReadHeader(BinaryReader reader, out long length, out long size, out bool full)
        {
            length = reader.ReadInt64();
            size = reader.ReadInt64();
            var hashes = new byte[reader.ReadInt32()][];
            full = reader.ReadBoolean();
            for (int i = 0; i < hashes.Length; i++)
            {
                hashes[i] = reader.ReadBytes(16);
            }
            return hashes;
        }

        private static int ReadBlock(Stream source, byte[] buffer)
        {
            int total = 0, n;
            while (total < buffer.Length && (n = source.Read(buffer, total, buffer.Length - total)) > 0)
            {
                total += n;
            }
            return total;
        }

        /// <summary>True when no version was recorded for this item.</summary>
        public bool HasNoVersion()
        {
            return notUploaded || uploadedVersion == null;
        }

        /// <summary>The version recorded by the upload.</summary>
        public FileVersion GetUploadedVersion()
        {
            return uploadedVersion;
        }
    }
}
