namespace TorbeRo.Backup.Engine
{
    public class RestoredVirtualMachine
    {
    }
}
