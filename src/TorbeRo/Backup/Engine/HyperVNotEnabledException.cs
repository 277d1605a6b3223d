namespace TorbeRo.Backup.Engine
{
    public class HyperVNotEnabledException
    {
    }
}
