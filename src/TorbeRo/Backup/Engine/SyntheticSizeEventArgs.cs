namespace TorbeRo.Backup.Engine
{
    public class SyntheticSizeEventArgs : System.EventArgs
    {
    }
}
