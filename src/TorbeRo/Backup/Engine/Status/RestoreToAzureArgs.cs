namespace TorbeRo.Backup.Engine.Status
{
    public class RestoreToAzureArgs : System.EventArgs
    {
    }
}
