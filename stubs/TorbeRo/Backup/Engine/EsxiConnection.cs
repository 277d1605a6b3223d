// Stand-in for writing a disk of an ESXi machine through VDDK: writes the disk file of the machine folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A writable stream onto one disk of a machine on the host. Two forms: by the machine's
    /// reference and disk backing file (ESXi restore), or by the machine's config path and the
    /// disk capacity (disk image restore to VMware).
    /// </summary>
    public class EsxiConnection : HostDiskStream
    {
        public EsxiConnection(string host, string rootFolder, string encryptionKey, bool singleBackupContainer, string vmReference, string diskBackingFile, int bufferSize, string datastorePath, RunCancelToken cancel)
        {
            Host = host;
            VmReference = vmReference;
            DiskPath = diskBackingFile;
            BufferSize = bufferSize;
            Cancel = cancel;
        }

        public EsxiConnection(string host, string login, string password, int port, string vmConfigPath, long capacity, int bufferSize, string sslThumbprint, RunCancelToken cancel)
        {
            Host = host;
            VmReference = vmConfigPath;
            Capacity = capacity;
            BufferSize = bufferSize;
            Cancel = cancel;
            EsxiVirtualMachine vm = EsxiVirtualMachine.Load(vmConfigPath);
            lock (Taken)
            {
                DiskPath = vm.GetDisks().First(d => d.CapacityInBytes == capacity && Taken.Add(vm.Uuid + d.Path)).Path;
            }
        }

        /// <summary>The disks (machine uuid and path) that connections of the second form took.</summary>
        private static readonly HashSet<string> Taken = new HashSet<string>();

        public string Host { get; private set; }

        public string VmReference { get; private set; }

        public string DiskPath { get; private set; }

        public long Capacity { get; private set; }

        public int BufferSize { get; private set; }

        protected RunCancelToken Cancel { get; private set; }

        /// <summary>
        /// The disk backing file; in the second form, chosen when made: the first disk of the machine
        /// whose config path is given that has the given capacity and that no earlier connection took.
        /// </summary>
        protected override Stream OpenDisk()
        {
            return new FileStream(DiskPath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 1);
        }
    }
}
