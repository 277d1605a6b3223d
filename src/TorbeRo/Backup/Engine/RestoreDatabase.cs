namespace TorbeRo.Backup.Engine
{
    /// <summary>One database of a restore plan and the name it is restored under.</summary>
    public class RestoreDatabase
    {
        public string DatabaseName { get; set; }

        /// <summary>Null restores under the original name.</summary>
        public string NewDatabaseName { get; set; }
    }
}
