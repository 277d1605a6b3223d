namespace TorbeRo.Backup.Engine
{
    public class RequestAbortedException
    {
    }
}
