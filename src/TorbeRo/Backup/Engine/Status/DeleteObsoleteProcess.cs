namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>Asks the Oracle engine to apply the database's own retention policy.</summary>
    public class DeleteObsoleteProcess
    {
    }
}
