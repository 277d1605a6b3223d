namespace TorbeRo.Backup.Engine
{
    public class ConsistencyIssue
    {
    }
}
