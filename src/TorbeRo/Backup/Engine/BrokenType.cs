namespace TorbeRo.Backup.Engine
{
    public enum BrokenType
    {
        IgnoredBad
    }
}
