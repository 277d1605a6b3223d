/*
 * Backup item that writes an IDiskImageSource's content into a destination stream when executed.
 */
using System.IO;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Copies one restored volume onto a destination volume.
    /// </summary>
    public class VolumeCopyItem : BackupItem
    {
        private readonly IDiskImageSource source;
        private readonly Stream destination;
        private readonly BaseConnection connection;

        public VolumeCopyItem(IDiskImageSource source, Stream destination, BaseConnection connection)
        {
            this.source = source;
            this.destination = destination;
            this.connection = connection;
        }

        public override void Execute()
        {
            // The using disposes the destination after the write, also when Write throws, so the
            // item takes ownership of the stream it was given.
            using (destination)
            {
                source.Write(destination);
            }
        }
    }
}
