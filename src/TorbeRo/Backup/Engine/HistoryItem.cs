namespace TorbeRo.Backup.Engine
{
    public class HistoryItem
    {
    }
}
