namespace TorbeRo.Backup.Engine
{
    public class EncryptionKeyProvider
    {
    }
}
