namespace TorbeRo.Backup.Engine
{
    public class EsxiVirtualMachine
    {
    }
}
