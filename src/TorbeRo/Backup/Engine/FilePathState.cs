using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The stored state of one path: its backup date and whether it is a date folder.</summary>
    public class FilePathState : ChecksumStateEntry
    {
        public FilePathState(string path, DateTime date, bool isDateFolder, object state)
            : base(state)
        {
            Path = path;
            Date = date;
            DateFolder = isDateFolder;
        }

        public string Path { get; private set; }

        public DateTime Date { get; set; }

        public bool DateFolder { get; set; }

        public DateTime GetDate()
        {
            return Date;
        }

        public bool IsDateFolder()
        {
            return DateFolder;
        }
    }
}
