namespace TorbeRo.Backup.Engine
{
    public class ExchangeComponentInfo
    {
    }
}
