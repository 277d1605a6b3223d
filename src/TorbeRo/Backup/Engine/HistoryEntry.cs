namespace TorbeRo.Backup.Engine
{
    public class HistoryEntry
    {
    }
}
