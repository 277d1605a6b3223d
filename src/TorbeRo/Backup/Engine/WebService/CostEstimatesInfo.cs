namespace TorbeRo.Backup.Engine.WebService
{
    public class CostEstimatesInfo
    {
    }
}
