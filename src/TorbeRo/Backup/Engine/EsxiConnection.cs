namespace TorbeRo.Backup.Engine
{
    public class EsxiConnection
    {
    }
}
