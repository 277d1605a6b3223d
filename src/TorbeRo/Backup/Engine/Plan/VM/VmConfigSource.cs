namespace TorbeRo.Backup.Engine.Plan.VM
{
    public class VmConfigSource
    {
    }
}
