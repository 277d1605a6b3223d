using System;
using System.IO;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A job that downloads one stored metadata file version into a stream.
    /// </summary>
    public class BackupMetafileDownload : BackupItem, IJob
    {
        public BackupMetafileDownload(string path, Stream target, string password, BackupVersion version)
            : this(path, target, password, version, version == null ? -1L : version.CompressedSize)
        {
        }

        public BackupMetafileDownload(string path, Stream target, string password, BackupVersion version, long size)
        {
            Path = path;
            Target = target;
            Password = password;
            Version = version;
            Size = size;
        }

        public string Path { get; private set; }

        public Stream Target { get; private set; }

        public string Password { get; private set; }

        public BackupVersion Version { get; private set; }

        public long Size { get; private set; }

        /// <summary>Copies the stored version into the target stream.</summary>
        public override void Execute()
        {
            var session = (StoredFile)Version.OpenSession();
            session.Open(null);
            using (Stream source = session.GetStream(null))
            {
                source.CopyTo(Target);
            }
        }
    }
}
