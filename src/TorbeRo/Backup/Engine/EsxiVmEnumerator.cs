namespace TorbeRo.Backup.Engine
{
    public class EsxiVmEnumerator
    {
    }
}
