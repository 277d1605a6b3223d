namespace TorbeRo.Backup.Engine
{
    public enum InstanceStateCodes
    {
        Pending,
        Terminated
    }
}
