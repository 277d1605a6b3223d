namespace TorbeRo.Backup.Engine
{
    public class EncryptionSettings
    {
    }
}
