namespace TorbeRo.Backup.Engine.Utils
{
    public class EventArgs<T> : System.EventArgs
    {
    }
}
