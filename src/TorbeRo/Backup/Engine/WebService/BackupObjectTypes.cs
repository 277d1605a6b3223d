namespace TorbeRo.Backup.Engine.WebService
{
    public enum BackupObjectTypes
    {
    }
}
