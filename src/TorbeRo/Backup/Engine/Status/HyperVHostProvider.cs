namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The Hyper-V host provider.
    /// </summary>
    public class HyperVHostProvider : HostProvider
    {
    }
}
