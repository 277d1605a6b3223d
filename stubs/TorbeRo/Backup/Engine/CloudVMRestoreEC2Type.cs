// Stand-in for the Amazon EC2 API / cloud-VM restore host: the restore target kinds its callers choose from.
namespace TorbeRo.Backup.Engine
{
    public enum CloudVMRestoreEC2Type
    {
        ExistedEcs,
        New,
        RemoteRestore
    }
}
