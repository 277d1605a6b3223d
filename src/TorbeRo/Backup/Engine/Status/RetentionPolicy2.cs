namespace TorbeRo.Backup.Engine.Status
{
    public class RetentionPolicy2
    {
    }
}
