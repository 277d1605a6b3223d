namespace TorbeRo.Backup.Engine
{
    public class HistoryDatabase
    {
    }
}
