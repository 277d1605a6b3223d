namespace TorbeRo.Backup.Engine
{
    public enum CloudVMRestoreEC2Type
    {
        ExistedEcs,
        New,
        RemoteRestore
    }
}
