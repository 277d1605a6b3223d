using System;
using System.Diagnostics;
using TorbeRo.Backup.Engine;

/// <summary>
/// Process entry point. The exit code is 0 only when the plan run reports success; any failure or
/// escaped exception gives 1.
/// </summary>
class Program
{
    public static int Main(string[] c)
    {
        try
        {
            var d = new BackupRunner();
            return d.RunPlan(c) ? 0 : 1;
        }
        catch (Exception e)
        {
            var f = new System.Text.StringBuilder();
            f.AppendFormat("An error occurred. Args=[{0}].", String.Join(",", c));
            f.AppendLine();
            f.AppendFormat("{0}: {1}", e.GetType().ToString(), e.Message);
            f.AppendLine();
            f.AppendFormat("{0}", e.StackTrace);
            f.AppendLine();

            // Exceptions that escape RunPlan are written to the event log here, with the
            // arguments, type, message and stack trace.
            EventLog.WriteEntry(EngineSettings.GetEventlogSource(), f.ToString(), EventLogEntryType.Error);

            return 1;
        }
    }
}
