namespace TorbeRo.Backup.Engine
{
    public class DeleteOperation
    {
    }
}
