namespace TorbeRo.Backup.Engine.WebService
{
    public class Notification2
    {
    }
}
