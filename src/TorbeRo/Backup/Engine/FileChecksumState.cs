using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The stored checksum of a path, with the path's state.</summary>
    public class FileChecksumState : FilePathState
    {
        public FileChecksumState(string path, DateTime date, byte[] checksum, object state)
            : base(path, date, false, state)
        {
            Checksum = checksum;
        }

        public byte[] Checksum { get; private set; }
    }
}
