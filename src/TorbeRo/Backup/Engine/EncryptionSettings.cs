namespace TorbeRo.Backup.Engine
{
    /// <summary>How stored data is encrypted: algorithm, key size and password.</summary>
    public class EncryptionSettings
    {
        public bool Enabled { get; set; }

        public string Algorithm { get; set; }

        public int KeySize { get; set; }

        public string Password { get; set; }
    }
}
