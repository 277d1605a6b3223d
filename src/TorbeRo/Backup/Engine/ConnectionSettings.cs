namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Settings of a connection to a virtual machine host: address and credentials, or for the
    /// restore the storage location (root folder) and the backup encryption key.
    /// </summary>
    public class ConnectionSettings
    {
        public string Host { get; private set; }

        public string Login { get; private set; }

        public string Password { get; private set; }

        public string ConnectionHost { get; private set; }

        public string RootFolder { get; private set; }

        public string EncryptionKey { get; private set; }

        public void SetHost(string host)
        {
            Host = host;
        }

        public void SetLogin(string login)
        {
            Login = login;
        }

        public void SetPassword(string password)
        {
            Password = password;
        }

        public void SetConnectionHost(string host)
        {
            ConnectionHost = host;
        }

        public void SetRootFolder(string rootFolder)
        {
            RootFolder = rootFolder;
        }

        public void SetEncryptionKey(string key)
        {
            EncryptionKey = key;
        }
    }
}
