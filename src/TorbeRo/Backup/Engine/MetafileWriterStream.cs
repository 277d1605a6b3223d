/*
 * Wraps a source stream for reading and writes a copy of each chunk read into a local file, at the
 * offset it came from. Seek and Position act on the source only, and Read sets the file's position
 * itself each time. Disposing closes the file but leaves the source open for its owner.
 */
using System;
using System.IO;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Reads through a source stream and saves every byte read, at the same offset, into a local
    /// metadata file (e.g. the MFT region read while scanning a volume).
    /// </summary>
    public class MetafileWriterStream : Stream
    {
        private readonly FileStream file;
        private readonly Stream source;

        public MetafileWriterStream(string fileName, Stream source)
        {
            DiskFileManager.CreatePath(fileName);
            // FileMode.Create empties any existing file, so each stream starts a fresh copy.
            file = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            this.source = source;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return source.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { return source.Length; }
        }

        public override long Position
        {
            get { return source.Position; }
            set { source.Position = value; }
        }

        public override void Flush()
        {
            file.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // The offset is taken before reading. With a seekable source the file mirrors source
            // offsets, so a seek to 4096 and then a 512-byte read fills file bytes 4096-4607;
            // otherwise the file's own position makes successive reads append one after another.
            long position = source.CanSeek ? source.Position : file.Position;
            int read = source.Read(buffer, offset, count);
            if (read > 0)
            {
                file.Position = position;
                file.Write(buffer, offset, read);
            }
            return read;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return source.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                file.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
