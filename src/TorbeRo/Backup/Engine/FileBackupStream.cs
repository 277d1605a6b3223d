using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The archive stream a file backup writes its blocks into, with its table of contents.
    /// Writing and clearing the stored stream belong to the storage design.
    /// </summary>
    public class FileBackupStream
    {
        public FileBackupStream(AdtbBackupStreamFormat format, string name)
        {
            Format = format;
            Name = name;
        }

        public AdtbBackupStreamFormat Format { get; private set; }

        public string Name { get; private set; }

        /// <summary>Drops the stored repository so the next run writes a new one.</summary>
        public void Clear(RunCancelToken cancel)
        {
            throw new NotImplementedException();
        }

        /// <summary>Starts a fresh, empty table of contents in the given format.</summary>
        public void initializeTOC(AdtbBackupStreamFormat format)
        {
            Format = format;
        }
    }
}
