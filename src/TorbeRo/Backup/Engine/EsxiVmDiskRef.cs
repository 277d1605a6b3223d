namespace TorbeRo.Backup.Engine
{
    public class EsxiVmDiskRef
    {
    }
}
