namespace TorbeRo.Backup.Engine
{
    public interface IBackupFileSettings
    {
    }
}
