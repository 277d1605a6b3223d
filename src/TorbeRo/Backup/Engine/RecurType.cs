namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Callers spell the real-time value both ways; both names carry the same value. None is the
    /// default of a plan without a schedule.
    /// </summary>
    public enum RecurType
    {
        None = 0,
        RealTime = 1,
        Realtime = RealTime
    }
}
