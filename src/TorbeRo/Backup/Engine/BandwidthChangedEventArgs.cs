namespace TorbeRo.Backup.Engine
{
    public class BandwidthChangedEventArgs : System.EventArgs
    {
    }
}
