namespace TorbeRo.Backup.Engine
{
    public class ADLessResponse
    {
    }
}
