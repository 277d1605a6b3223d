namespace TorbeRo.Backup.Engine
{
    public class RetentionTask
    {
    }
}
