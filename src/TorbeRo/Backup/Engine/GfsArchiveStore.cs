namespace TorbeRo.Backup.Engine
{
    /// <summary>The archive store of one GFS job: the job's name and its bunch.</summary>
    public class GfsArchiveStore : BackupStoreProvider
    {
        public GfsArchiveStore(Status.AccountContext account, string jobName, string bunchName)
            : base(account)
        {
            JobName = jobName;
            BunchName = bunchName;
        }

        public string JobName { get; private set; }

        public string BunchName { get; private set; }
    }
}
