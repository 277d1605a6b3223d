namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Why a stored version is broken. None (the default) is a sound version.
    /// </summary>
    public enum BrokenType
    {
        None,
        IgnoredBad
    }
}
