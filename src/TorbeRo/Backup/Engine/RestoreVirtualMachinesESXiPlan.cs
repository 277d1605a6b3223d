namespace TorbeRo.Backup.Engine
{
    public class RestoreVirtualMachinesESXiPlan
    {
    }
}
