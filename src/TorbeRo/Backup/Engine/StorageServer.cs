namespace TorbeRo.Backup.Engine
{
    /// <summary>The server behind a connection, with the client that talks to it.</summary>
    public class StorageServer
    {
        public StorageServer(string address)
        {
            Address = address;
            Client = new StorageClient(this);
        }

        public string Address { get; private set; }

        public StorageClient Client { get; private set; }
    }
}
