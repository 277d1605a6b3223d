namespace TorbeRo.Backup.Engine
{
    public class HistoryTree
    {
    }
}
