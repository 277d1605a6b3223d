namespace TorbeRo.Backup.Engine
{
    public enum InterruptReason
    {
        None
    }
}
