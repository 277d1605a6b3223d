namespace TorbeRo.Backup.Engine
{
    public class VssEngineEventArgs : System.EventArgs
    {
    }
}
