namespace TorbeRo.Backup.Engine.Status
{
    public class RestoreToGCEArgs : System.EventArgs
    {
    }
}
