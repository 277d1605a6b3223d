/*
 * One stored part file of a system image, listed in its metadata and restored as a PartFile.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    public class SystemImageFile
    {
        public long DatabaseID { get; set; }

        public DateTime DateModifiedUTC { get; set; }

        public string HistoryPath { get; set; }
    }
}
