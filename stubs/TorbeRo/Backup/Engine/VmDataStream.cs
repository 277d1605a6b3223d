// Stand-in for reading a snapshot disk of an ESXi machine through VDDK: reads the disk file of the machine folder.
using System.IO;

namespace TorbeRo.Backup.Engine
{
    public class VmDataStream : HostDiskStream
    {
        public VmDataStream(string host, string login, string password, int port, string vmReference, string diskPath, int bufferSize, string sessionTicket, RunCancelToken cancel)
        {
            Host = host;
            VmReference = vmReference;
            DiskPath = diskPath;
            BufferSize = bufferSize;
            Cancel = cancel;
        }

        public string Host { get; private set; }

        public string VmReference { get; private set; }

        public string DiskPath { get; private set; }

        public int BufferSize { get; private set; }

        protected RunCancelToken Cancel { get; private set; }

        /// <summary>The snapshot's frozen disk file, read only.</summary>
        protected override Stream OpenDisk()
        {
            return new FileStream(DiskPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
    }
}
