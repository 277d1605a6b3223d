using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The file a transfer is processing; GetPath() is its path.</summary>
    public class FileProcessingEventArgs : EventArgs
    {
        private readonly string file;

        public FileProcessingEventArgs(string file)
        {
            this.file = file;
        }

        public string GetPath()
        {
            return file;
        }
    }
}
