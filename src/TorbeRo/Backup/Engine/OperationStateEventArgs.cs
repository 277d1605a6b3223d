namespace TorbeRo.Backup.Engine
{
    public class OperationStateEventArgs : System.EventArgs
    {
    }
}
