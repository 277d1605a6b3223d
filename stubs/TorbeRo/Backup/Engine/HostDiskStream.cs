// Stand-in for the VMware disk transport (VDDK/NFC): common part of the streams that read or write a disk file of a machine in the host folder.
using System;
using System.IO;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A stream over one disk of a machine on the host stand-in. Opening the disk file needs the
    /// host-folder layout; until then every data operation throws.
    /// </summary>
    public abstract class HostDiskStream : Stream
    {
        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotImplementedException(); }
        }

        public override long Position
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }
    }
}
