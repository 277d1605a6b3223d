namespace TorbeRo.Backup.Engine
{
    public class ItemEventArgs : System.EventArgs
    {
    }
}
