namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>The encryption password of the running job and whether a wrong one is tolerated.</summary>
    public static class EncryptionKeyStore
    {
        public static string Password { get; private set; }

        public static bool IgnoreInvalidKey { get; private set; }

        public static void SetPassword(string password)
        {
            Password = password;
        }

        public static void SetIgnoreInvalidKey(bool ignoreInvalidKey)
        {
            IgnoreInvalidKey = ignoreInvalidKey;
        }
    }
}
