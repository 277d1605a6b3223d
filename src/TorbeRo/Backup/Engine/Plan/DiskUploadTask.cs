using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Queue item that writes one disk (Source) to its destination, reporting progress messages.
    /// </summary>
    public class DiskUploadTask : BackupItem
    {
        public DiskUploadTask(IDiskImageSource source, BaseConnection connection, DiskUploadHandler.ProgressHandler progress)
            : base(connection)
        {
            Source = source;
            Progress = progress;
        }

        public IDiskImageSource Source { get; private set; }

        public DiskUploadHandler.ProgressHandler Progress { get; private set; }

        public override void Execute()
        {
            Source.Write(null);
        }
    }
}
