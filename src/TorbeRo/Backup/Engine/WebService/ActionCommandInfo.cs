namespace TorbeRo.Backup.Engine.WebService
{
    public class ActionCommandInfo
    {
    }
}
