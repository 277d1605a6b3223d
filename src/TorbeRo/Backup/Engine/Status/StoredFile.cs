using System;
using System.IO;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// A stored file opened for reading back (a disk image, a block-level file, a VM config):
    /// preparation (e.g. retrieval from cold storage), then a stream over its content. Reading
    /// the stored content belongs to the storage design.
    /// </summary>
    public class StoredFile
    {
        public StoredFile(BaseConnection connection, string cloudPath)
        {
            Connection = connection;
            CloudPath = cloudPath;
        }

        protected BaseConnection Connection { get; private set; }

        public string CloudPath { get; protected set; }

        public void Open(RunCancelToken cancel)
        {
            Prepare(null);
        }

        public virtual void Prepare(CancellationState cancel)
        {
            throw new NotImplementedException();
        }

        public void RequestPreparation(CancellationState cancel)
        {
            Prepare(cancel);
        }

        public virtual Stream GetStream(RunCancelToken cancel)
        {
            throw new NotImplementedException();
        }

        public virtual Stream OpenConfig(CancellationState cancel)
        {
            throw new NotImplementedException();
        }
    }
}
