/*
 * Plain holder for an import job's reported state: creation time, location and progress codes with
 * their messages, a warning and the signature file contents.
 */
using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>State of an import (device shipping) job.</summary>
    public class GetStatusResult
    {
        public DateTime CreationDate { get; set; }

        public string LocationCode { get; set; }

        public string LocationMessage { get; set; }

        public JobProgressStatus ProgressCode { get; set; }

        public string ProgressMessage { get; set; }

        public string WarningMessage { get; set; }

        public string SignatureFileContents { get; set; }
    }
}
