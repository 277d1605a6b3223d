namespace TorbeRo.Backup.Engine
{
    public class RansomwareEventArgs : System.EventArgs
    {
    }
}
