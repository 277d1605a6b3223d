namespace TorbeRo.Backup.Engine
{
    public class ProcessingArgs : System.EventArgs
    {
    }
}
