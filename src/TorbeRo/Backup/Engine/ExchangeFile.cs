namespace TorbeRo.Backup.Engine
{
    public class ExchangeFile
    {
    }
}
