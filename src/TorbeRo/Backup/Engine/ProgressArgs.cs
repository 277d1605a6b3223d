namespace TorbeRo.Backup.Engine
{
    public class ProgressArgs : System.EventArgs
    {
    }
}
