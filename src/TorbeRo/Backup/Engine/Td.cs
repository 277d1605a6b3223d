namespace TorbeRo.Backup.Engine
{
    public class Td
    {
    }
}
