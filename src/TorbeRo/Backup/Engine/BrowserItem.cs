namespace TorbeRo.Backup.Engine
{
    public class BrowserItem
    {
    }
}
