using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A command run before or after a plan (through cmd.exe on Windows, /bin/sh elsewhere).
    /// Run waits for the command; a non-zero exit code or a start failure marks it Failed with the
    /// command's error output (or the exception message) as ErrorMessage.
    /// </summary>
    public class BackupAction
    {
        private Process _process;

        public bool Enabled { get; set; }

        public string CommandLine { get; set; }

        public string Arguments { get; set; }

        public bool RunOnBackupFailure { get; set; }

        [XmlIgnore]
        public bool Executed { get; private set; }

        [XmlIgnore]
        public bool Failed { get; private set; }

        [XmlIgnore]
        public string ErrorMessage { get; private set; }

        public string FullCommandLine
        {
            get
            {
                return string.IsNullOrEmpty(Arguments) ? CommandLine : CommandLine + " " + Arguments;
            }
        }

        public void Run()
        {
            Executed = true;
            Failed = false;
            ErrorMessage = null;
            try
            {
                bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
                var info = new ProcessStartInfo
                {
                    FileName = windows ? "cmd.exe" : "/bin/sh",
                    Arguments = windows ? "/c " + FullCommandLine : "-c \"" + (FullCommandLine ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"",
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(info))
                {
                    _process = process;
                    process.OutputDataReceived += (s, e) => { };
                    process.BeginOutputReadLine();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        Failed = true;
                        ErrorMessage = string.IsNullOrEmpty(error)
                            ? string.Format("Exit code {0}", process.ExitCode)
                            : error.Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                Failed = true;
                ErrorMessage = ex.Message;
            }
            finally
            {
                _process = null;
            }
        }

        public void Cancel()
        {
            Process process = _process;
            try
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
