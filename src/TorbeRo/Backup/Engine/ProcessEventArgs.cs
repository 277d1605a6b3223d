namespace TorbeRo.Backup.Engine
{
    public class ProcessEventArgs : System.EventArgs
    {
    }
}
