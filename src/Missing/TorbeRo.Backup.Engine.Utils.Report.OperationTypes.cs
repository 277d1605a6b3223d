namespace TorbeRo.Backup.Engine.Utils.Report.OperationTypes
{
}
