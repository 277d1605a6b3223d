/*
 * One stored image file: database id, modification time and history path.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    public class DiskImageFile
    {
        public long DatabaseID { get; set; }

        public DateTime DateModifiedUTC { get; set; }

        public string HistoryPath { get; set; }
    }
}
