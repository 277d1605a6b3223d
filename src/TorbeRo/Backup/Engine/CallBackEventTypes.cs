namespace TorbeRo.Backup.Engine
{
    public enum CallBackEventTypes
    {
        Info
    }
}
