namespace TorbeRo.Backup.Engine
{
    /// <summary>A rule that leaves matching paths out of a folder listing.</summary>
    public class DismissRule
    {
    }
}
