/*
 * Appends timestamped lines to one log file chosen through static state. When LogFileName is null
 * or empty, Start and every write return at once. Start rotates older logs into numbered copies.
 * GetLogger instances add their name to each line and go through the shared Write, which appends
 * under one static lock, so lines from several threads don't interleave.
 */
using System;
using System.IO;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Writes log lines to the file named by <see cref="LogFileName"/>; with no file set, lines are
    /// dropped. Named instances write to the same file with their name in the line.
    /// </summary>
    public class TordaFenLogger
    {
        private static readonly object sync = new object();
        /// <summary>
        /// This stays -1 until SetMaxSizeRollBackups is called; Start keeps the larger of this
        /// value and its own argument.
        /// </summary>
        private static int maxSizeRollBackups = -1;
        private readonly string name;

        private TordaFenLogger(string name)
        {
            this.name = name;
        }

        public static string LogFileName { get; set; }

        public static int InMemoryEventListSize { get; set; }

        public static int LoggingLevel { get; set; }

        public static TordaFenLogger GetLogger(string name)
        {
            return new TordaFenLogger(name);
        }

        public static void SetMaxSizeRollBackups(int count)
        {
            maxSizeRollBackups = count;
        }

        /// <summary>
        /// Opens the current log file. When rolled backups are kept, the previous log moves to
        /// name.1, name.1 to name.2 and so on, and the oldest beyond the limit is deleted.
        /// </summary>
        public static void Start(int rollBackups)
        {
            string file = LogFileName;
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            lock (sync)
            {
                // GetFullPath makes a bare file name resolve against the current folder, so
                // GetDirectoryName has a folder to create.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                // For example, Start(3) after SetMaxSizeRollBackups(5) keeps 5 copies; when both
                // values are zero or negative, nothing is rotated.
                int keep = Math.Max(rollBackups, maxSizeRollBackups);
                if (keep > 0 && File.Exists(file))
                {
                    // File.Delete does nothing when the file is absent. With keep 3, log.3 is
                    // deleted, log.2 becomes log.3, log.1 becomes log.2, and the log becomes
                    // log.1.
                    File.Delete(file + "." + keep);
                    // Counting down means each move's target name has already been freed.
                    for (int i = keep - 1; i >= 1; i--)
                    {
                        if (File.Exists(file + "." + i))
                        {
                            File.Move(file + "." + i, file + "." + (i + 1));
                        }
                    }
                    File.Move(file, file + ".1");
                }
            }
        }

        public static string TimeSpanToString(TimeSpan span)
        {
            // TotalHours keeps whole days in the hour count, so 1 day 2:03:04 gives 26:03:04.
            return string.Format("{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
        }

        internal static string Format(string format, object[] args)
        {
            // With no args the text is used as written, so braces in a plain message don't throw.
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        internal static void Write(string level, string message, Exception exception = null)
        {
            string file = LogFileName;
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            // DateTime.Now gives local time; the exception text, including its stack trace,
            // follows on new lines.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss,fff} {1} {2}{3}", DateTime.Now, level, message,
                exception == null ? string.Empty : Environment.NewLine + exception);
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                File.AppendAllText(file, line + Environment.NewLine);
            }
        }

        public void Info(string message)
        {
            // Info takes the message literally; InfoFormat and Notice pass their args through
            // Format.
            Write("INFO", name + ": " + message);
        }

        public void InfoFormat(string format, params object[] args)
        {
            Write("INFO", name + ": " + Format(format, args));
        }

        public void Notice(string format, params object[] args)
        {
            Write("NOTICE", name + ": " + Format(format, args));
        }
    }
}
