/*
 * One machine's result; the VM engine sets Succeeded when all of its files finished, else Failed.
 */
namespace TorbeRo.Client.SG.MBS
{
    public class VMWareVMBackupInfo
    {
        public string MachineName { get; set; }

        public string Message { get; set; }

        public ActionCommandResult Result { get; set; }

        public long Size { get; set; }
    }
}
