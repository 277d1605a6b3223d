namespace TorbeRo.Backup.Engine
{
    public interface IFullSchedule
    {
    }
}
