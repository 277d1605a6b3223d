using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>How an engine operation reports its progress: a callback called every PollingInterval ms.</summary>
    public class OperationContext
    {
        public int PollingInterval { get; set; }

        public Action<ProgressInfo> UploadFileProgress { get; set; }
    }
}
