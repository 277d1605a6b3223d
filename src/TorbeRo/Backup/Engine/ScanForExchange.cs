namespace TorbeRo.Backup.Engine
{
    public class ScanForExchange
    {
    }
}
