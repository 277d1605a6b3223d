namespace TorbeRo.Backup.Engine
{
    public enum RecurType
    {
        RealTime,
        Realtime
    }
}
