// Stand-in for an Amazon S3 account (with Snowball import): its storage is S3CommonConnection's bucket folder; the Snowball
// import members are reached only with the import licence feature, which the licence stand-in refuses.
using System;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class S3Connection : S3CommonConnection
    {
        public bool ForceSharing { get; set; }

        public void SnowballStart(ImportBackupPlanInfo importSettings, RunCancelToken cancel)
        {
            throw new NotImplementedException();
        }

        public void SnowballStop(RunCancelToken cancel)
        {
            throw new NotImplementedException();
        }

        public GetStatusResult GetImportJobStatus(string jobId)
        {
            throw new NotImplementedException();
        }
    }
}
