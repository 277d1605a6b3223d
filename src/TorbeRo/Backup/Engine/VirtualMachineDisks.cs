namespace TorbeRo.Backup.Engine
{
    public class VirtualMachineDisks
    {
    }
}
