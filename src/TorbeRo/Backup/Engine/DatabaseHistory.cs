namespace TorbeRo.Backup.Engine
{
    public class DatabaseHistory
    {
    }
}
