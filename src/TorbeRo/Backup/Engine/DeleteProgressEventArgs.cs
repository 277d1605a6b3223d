namespace TorbeRo.Backup.Engine
{
    public class DeleteProgressEventArgs : System.EventArgs
    {
    }
}
