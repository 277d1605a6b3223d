namespace TorbeRo.Backup.Engine
{
    public class ExchangeBackupData
    {
    }
}
