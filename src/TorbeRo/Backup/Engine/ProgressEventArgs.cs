namespace TorbeRo.Backup.Engine
{
    public class ProgressEventArgs : System.EventArgs
    {
    }
}
