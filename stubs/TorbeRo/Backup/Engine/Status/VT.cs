namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Context of a shadow-copy snapshot set.
    /// </summary>
    public enum VT
    {
        AppRollback
    }
}
