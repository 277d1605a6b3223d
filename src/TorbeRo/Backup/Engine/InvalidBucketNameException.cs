namespace TorbeRo.Backup.Engine
{
    public class InvalidBucketNameException
    {
    }
}
