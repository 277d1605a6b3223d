namespace TorbeRo.Backup.Engine.Status
{
    public class TransferStatusArgs : System.EventArgs
    {
    }
}
