namespace TorbeRo.Backup.Engine.Status
{
    public class ResultHelper
    {
        public class ExistsResult<T>
        {
        }
    }
}
