// Stand-in for the VMware disk transport (VDDK/NFC): common part of the streams that read or write a disk file of a machine in the host folder.
using System.IO;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A stream over one disk file of a machine on the host stand-in, opened on first use.
    /// </summary>
    public abstract class HostDiskStream : Stream
    {
        private Stream file;

        /// <summary>The disk file, opened for reading or writing.</summary>
        protected abstract Stream OpenDisk();

        private Stream File
        {
            get { return file ?? (file = OpenDisk()); }
        }

        public override bool CanRead
        {
            get { return File.CanRead; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return File.CanWrite; }
        }

        public override long Length
        {
            get { return File.Length; }
        }

        public override long Position
        {
            get { return File.Position; }
            set { File.Position = value; }
        }

        public override void Flush()
        {
            file?.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return File.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return File.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            File.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            File.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            file?.Dispose();
            file = null;
            base.Dispose(disposing);
        }
    }
}
