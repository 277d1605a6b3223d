using System;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The client of a storage server: listing and the server's capabilities.</summary>
    public class StorageClient
    {
        public StorageClient(StorageServer server)
        {
            Server = server;
            SupportsCbFileContainers = true;
        }

        public StorageServer Server { get; private set; }

        /// <summary>Whether small files may be packed into containers on this server.</summary>
        public bool SupportsCbFileContainers { get; set; }

        public ListingResult ListFiles(string bucket, string prefix, string delimiter, ListingFilter filter,
            ListingOptions options, CancellationState cancel)
        {
            throw new NotImplementedException();
        }
    }
}
