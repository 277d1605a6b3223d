namespace TorbeRo.Backup.Engine
{
    public class MultiDeleteItem
    {
    }
}
