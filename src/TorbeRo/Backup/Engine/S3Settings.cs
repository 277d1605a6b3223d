namespace TorbeRo.Backup.Engine
{
    public class S3Settings
    {
    }
}
