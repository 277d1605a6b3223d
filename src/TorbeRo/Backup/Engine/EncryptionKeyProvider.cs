namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The password stored data is decrypted with, handed to the readers of stored files.
    /// </summary>
    public class EncryptionKeyProvider
    {
        public EncryptionKeyProvider(string password)
        {
            Password = password;
        }

        public string Password { get; private set; }
    }
}
