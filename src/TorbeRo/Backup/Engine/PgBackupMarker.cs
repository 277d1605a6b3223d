using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A file that exists while a backup of a data directory is running: written when StartTime is
    /// set, deleted by the engine once the copy is done. Kept in the temp folder so it is not part
    /// of the data directory it guards.
    /// </summary>
    public class PgBackupMarker
    {
        private DateTime startTime;
        private DateTime finishTime;

        public string DataDir { get; set; }

        public string FileName
        {
            get
            {
                string key = (DataDir ?? string.Empty).TrimEnd('\\', '/').ToLowerInvariant();
                using (SHA1 sha = SHA1.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                    string hex = BitConverter.ToString(hash).Replace("-", string.Empty);
                    return Path.Combine(Path.GetTempPath(), "pgbackup_" + hex + ".marker");
                }
            }
        }

        public bool IsActive
        {
            get { return System.IO.File.Exists(FileName); }
        }

        public DateTime StartTime
        {
            get { return startTime; }
            set
            {
                startTime = value;
                Write();
            }
        }

        public DateTime FinishTime
        {
            get { return finishTime; }
            set
            {
                finishTime = value;
                if (IsActive)
                {
                    Write();
                }
            }
        }

        private void Write()
        {
            var text = new StringBuilder();
            text.AppendLine(DataDir);
            text.AppendLine(startTime.ToString("o", CultureInfo.InvariantCulture));
            if (finishTime != DateTime.MinValue)
            {
                text.AppendLine(finishTime.ToString("o", CultureInfo.InvariantCulture));
            }
            System.IO.File.WriteAllText(FileName, text.ToString());
        }
    }
}
