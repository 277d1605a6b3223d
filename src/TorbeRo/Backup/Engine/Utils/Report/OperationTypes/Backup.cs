namespace TorbeRo.Backup.Engine.Utils.Report.OperationTypes
{
    public class Backup
    {
    }
}
