using TorbeRo.Backup.Engine.WebService;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Result of one virtual machine in a backup run, as put in the e-mail and SMTP reports.
    /// </summary>
    public class VMWareVMBackupInfo
    {
        public string MachineName { get; set; }

        public string Message { get; set; }

        public ActionCommandResult Result { get; set; }

        public long Size { get; set; }
    }
}
