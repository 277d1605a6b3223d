using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Progress of one file operation, in percent.
    /// </summary>
    public class FileNotification : EventArgs
    {
        public int Progress { get; set; }
    }
}
