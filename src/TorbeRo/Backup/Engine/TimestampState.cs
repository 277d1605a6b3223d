namespace TorbeRo.Backup.Engine
{
    public class TimestampState
    {
    }
}
