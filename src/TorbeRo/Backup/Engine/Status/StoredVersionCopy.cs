using System;
using System.IO;
using System.IO.Compression;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Copies one stored version of a source account to the destination account under the same
    /// history path and backup time, and records it in the destination's history. A gzip-compressed
    /// version is decompressed when the plan asks for it. Versions are stored as plain copies, so a
    /// plan asking for decryption cannot decrypt them: the copy fails with InvalidKeyException.
    /// </summary>
    public class StoredVersionCopy : BackupFileWriter
    {
        private readonly BaseConnection source;
        private readonly HistoryDatabase history;
        private readonly FileVersion version;
        private readonly bool decompress;
        private readonly bool decrypt;

        public StoredVersionCopy(BaseConnection source, BaseConnection destination, HistoryDatabase history, FileVersion version,
            bool decompress, bool decrypt)
            : base(destination)
        {
            this.source = source;
            this.history = history;
            this.version = version;
            this.decompress = decompress;
            this.decrypt = decrypt;
            FullName = source.GetCloudDestinationFolder(version.CloudPath);
            Name = System.IO.Path.GetFileName(version.HistoryPath);
            HistoryPath = version.HistoryPath;
            BackupTime = version.BackupDateUTC;
            FileSize = version.CompressedSize;
        }

        public override void Execute()
        {
            if (decrypt)
            {
                throw new InvalidKeyException(FullName + ": the stored version is a plain copy, not in an encrypted format.");
            }
            string temp = System.IO.Path.GetTempFileName();
            try
            {
                using (Stream input = OpenSource())
                using (Stream output = System.IO.File.Create(temp))
                {
                    input.CopyTo(output);
                }
                FileSize = OriginalSize = new FileInfo(temp).Length;
                ModifiedDateUtc = version.ModifyDateUTC;
                FileVersion = new FileVersion
                {
                    HistoryPath = HistoryPath,
                    ModifyDateUTC = version.ModifyDateUTC,
                    CompressedSize = FileSize,
                    OriginalSize = OriginalSize,
                    BackupDateUTC = BackupTime,
                    CloudPath = Connection.StoreVersion(temp, HistoryPath, BackupTime)
                };
                history.AddVersion(FileVersion);
                FullName = Connection.GetCloudDestinationFolder(FileVersion.CloudPath);
            }
            finally
            {
                System.IO.File.Delete(temp);
            }
        }

        /// <summary>The stored data, through a gzip decompressor when asked for and the data starts with the gzip header.</summary>
        private Stream OpenSource()
        {
            Stream stream = source.OpenStoredVersion(version.CloudPath);
            if (!decompress)
            {
                return stream;
            }
            bool gzip = stream.ReadByte() == 0x1f && stream.ReadByte() == 0x8b;
            stream.Dispose();
            stream = source.OpenStoredVersion(version.CloudPath);
            return gzip ? new GZipStream(stream, CompressionMode.Decompress) : stream;
        }
    }
}
