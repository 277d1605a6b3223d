namespace TorbeRo.Backup.Engine
{
    public class CommandArgs : System.EventArgs
    {
    }
}
