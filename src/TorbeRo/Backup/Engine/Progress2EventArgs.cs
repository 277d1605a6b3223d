namespace TorbeRo.Backup.Engine
{
    public class Progress2EventArgs : System.EventArgs
    {
    }
}
