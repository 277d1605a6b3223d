namespace TorbeRo.Backup.Engine.Status
{
    public class RestoreToEC2Args : System.EventArgs
    {
    }
}
