namespace TorbeRo.Backup.Engine
{
    public class ESXiAccessorBase
    {
    }
}
