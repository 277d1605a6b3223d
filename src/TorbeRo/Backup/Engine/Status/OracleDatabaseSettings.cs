namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>Where an Oracle database is reached.</summary>
    public class OracleDatabaseSettings
    {
        public string Host { get; set; }

        public string InstanceName { get; set; }

        public string GetHost()
        {
            return Host;
        }
    }
}
