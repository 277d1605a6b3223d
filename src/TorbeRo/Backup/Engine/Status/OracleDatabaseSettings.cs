namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>Where an Oracle database is reached.</summary>
    public class OracleDatabaseSettings
    {
        public string Host { get; set; }

        public string InstanceName { get; set; }

        /// <summary>The account backup sets are written to (set by the connection that holds these settings).</summary>
        [System.Xml.Serialization.XmlIgnore]
        public TorbeRo.Backup.Engine.Cloud.Connection.BaseConnection Storage { get; set; }

        public string GetHost()
        {
            return Host;
        }
    }
}
