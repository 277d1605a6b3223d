namespace TorbeRo.Backup.Engine
{
    public class EsxiClient
    {
    }
}
