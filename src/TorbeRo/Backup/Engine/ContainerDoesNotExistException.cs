namespace TorbeRo.Backup.Engine
{
    public class ContainerDoesNotExistException
    {
    }
}
