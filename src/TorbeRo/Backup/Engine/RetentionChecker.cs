namespace TorbeRo.Backup.Engine
{
    public class RetentionChecker
    {
    }
}
