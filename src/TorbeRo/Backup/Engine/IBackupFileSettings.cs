namespace TorbeRo.Backup.Engine
{
    /// <summary>The options an uploader reads from a plan or a prepared settings object.</summary>
    public interface IBackupFileSettings
    {
        bool UseCompression { get; }

        EncryptionSettings GetEncryptionSettings();
    }
}
