namespace TorbeRo.Backup.Engine.Status
{
    public static class OracleRestoreType
    {
    }
}
