using System;
using System.Diagnostics;
using System.IO;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// PostgreSQL data-folder checks and running SQL through psql.
    /// </summary>
    public static class MetaDataUtils
    {
        private const string VersionFileName = "PG_VERSION";

        public static bool IsValidDataFolder(string dataDirectory)
        {
            return !string.IsNullOrEmpty(dataDirectory)
                && Directory.Exists(dataDirectory)
                && File.Exists(Path.Combine(dataDirectory, VersionFileName));
        }

        public static string UpToOneLever(string path)
        {
            return Path.GetDirectoryName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        /// <summary>
        /// Runs one SQL command with psql; the password goes through PGPASSWORD, never the
        /// command line. Throws when psql fails.
        /// </summary>
        public static void ExecuteCommand(string psqlPath, string commandText, int port, string user, string password, string host, string database)
        {
            var info = new ProcessStartInfo(psqlPath)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            info.Arguments = string.Format("-X -v ON_ERROR_STOP=1 -h \"{0}\" -p {1} -U \"{2}\" -d \"{3}\" -c \"{4}\"",
                host, port, user, database, commandText.Replace("\"", "\\\""));
            if (!string.IsNullOrEmpty(password))
            {
                info.EnvironmentVariables["PGPASSWORD"] = password;
            }
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(string.Format("psql exited with {0}: {1}{2}", process.ExitCode, error, output));
                }
            }
        }
    }
}
