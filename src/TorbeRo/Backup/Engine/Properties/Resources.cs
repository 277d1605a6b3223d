namespace TorbeRo.Backup.Engine.Properties
{
    public class Resources
    {
    }
}
