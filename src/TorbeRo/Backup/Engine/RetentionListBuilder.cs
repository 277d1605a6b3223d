namespace TorbeRo.Backup.Engine
{
    public class RetentionListBuilder
    {
    }
}
