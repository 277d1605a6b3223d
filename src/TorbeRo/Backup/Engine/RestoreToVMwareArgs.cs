namespace TorbeRo.Backup.Engine
{
    public class RestoreToVMwareArgs : System.EventArgs
    {
    }
}
