namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Settings of a Hyper-V host session.
    /// </summary>
    public class HyperVSessionSettings
    {
    }
}
