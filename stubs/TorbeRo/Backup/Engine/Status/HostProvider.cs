// Stand-in for a virtual machine host provider: opens sessions on the folder that stands for the host.
namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Opens sessions on a virtual machine host: CreateSettings() reads the connection settings, Connect(settings)
    /// opens a session with them. The Hyper-V host is the HyperVHostFolder setting.
    /// </summary>
    public class HostProvider
    {
        public virtual object CreateSettings()
        {
            return new HyperVSessionSettings();
        }

        public virtual IEsxiSessionCore Connect(object settings)
        {
            return new HyperVHostSession(EngineSettings.Instance.HyperVHostFolder);
        }
    }
}
