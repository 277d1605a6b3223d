namespace TorbeRo.Backup.Engine
{
    public class TransactionLogsScope
    {
    }
}
