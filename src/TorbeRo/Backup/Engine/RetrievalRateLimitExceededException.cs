namespace TorbeRo.Backup.Engine
{
    public class RetrievalRateLimitExceededException
    {
    }
}
