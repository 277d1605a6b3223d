namespace TorbeRo.Backup.Engine
{
    public class HistoryStore
    {
    }
}
