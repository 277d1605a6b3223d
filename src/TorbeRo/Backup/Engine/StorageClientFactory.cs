/*
 * Returns the client each StorageServer creates in its constructor; a null server throws.
 */
namespace TorbeRo.Backup.Engine
{
    public static class StorageClientFactory
    {
        public static StorageClient Create(StorageServer server)
        {
            return server.Client;
        }
    }
}
