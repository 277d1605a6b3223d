// Stand-in for a virtual machine host provider: opens sessions on the folder that stands for the host.
namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Opens sessions on a virtual machine host: Su() reads the connection settings, SU(settings)
    /// opens a session with them. The Hyper-V host is the HyperVHostFolder setting.
    /// </summary>
    public class HostProvider
    {
        public virtual object Su()
        {
            return new HyperVSessionSettings();
        }

        public virtual IEsxiSessionCore SU(object settings)
        {
            return new HyperVHostSession(EngineSettings.Instance.HyperVHostFolder);
        }
    }
}
