/// <summary>Process-wide names shared by the engines.</summary>
internal static class Engine
{
    public const string BackupPlanMutexName = "BackupPlanMutex";
}
