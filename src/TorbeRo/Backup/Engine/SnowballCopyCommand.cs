/*
 * Describes one queued copy of a file uploaded to an import device to its final storage name. It
 * holds the storage client, S3 connection, bucket, source and destination names, version, plan id
 * and the run's cancel token.
 */
using System;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Copies a file uploaded to an import device to its final storage name.</summary>
    public class SnowballCopyCommand : QueuedCommand
    {
        /// <summary>
        /// Each argument is stored as given, with no checks. The setters are private, so the values
        /// stay fixed once the command is built.
        /// </summary>
        public SnowballCopyCommand(StorageClient client, S3Connection connection, string bucket, string destFileName,
            string sourceFileName, FileVersion version, Guid planId, RunCancelToken cancel)
        {
            Client = client;
            Connection = connection;
            Bucket = bucket;
            DestFileName = destFileName;
            SourceFileName = sourceFileName;
            Version = version;
            PlanId = planId;
            Cancel = cancel;
        }

        public StorageClient Client { get; private set; }

        public S3Connection Connection { get; private set; }

        public string Bucket { get; private set; }

        public string DestFileName { get; private set; }

        public string SourceFileName { get; private set; }

        public FileVersion Version { get; private set; }

        public Guid PlanId { get; private set; }

        /// <summary>
        /// The token passed in by the run, kept as a reference rather than a new one.
        /// </summary>
        public RunCancelToken Cancel { get; private set; }

        public override string Execute()
        {
            throw new NotImplementedException();
        }
    }
}
