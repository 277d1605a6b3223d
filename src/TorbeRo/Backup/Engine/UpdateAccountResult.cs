namespace TorbeRo.Backup.Engine
{
    public class UpdateAccountResult
    {
    }
}
