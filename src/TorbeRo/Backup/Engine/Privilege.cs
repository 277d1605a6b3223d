namespace TorbeRo.Backup.Engine
{
    public enum Privilege
    {
        Backup,
        Restore
    }
}
