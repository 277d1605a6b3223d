namespace TorbeRo.Backup.Engine
{
    public class RetentionItem
    {
    }
}
