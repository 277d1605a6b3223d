/*
 * Runs one plan through BackupRunner, maps the outcome to an exit code and writes anything
 * escaping RunPlan to the Windows event log.
 */
using System;
using System.Diagnostics;
using TorbeRo.Backup.Engine;

class Program
{
    public static int Main(string[] args)
    {
        try
        {
            var runner = new BackupRunner();
            // 0 means RunPlan returned true; false and a caught exception both give 1.
            return runner.RunPlan(args) ? 0 : 1;
        }
        catch (Exception e)
        {
            var message = new System.Text.StringBuilder();
            message.AppendFormat("An error occurred. Args=[{0}].", String.Join(",", args));
            message.AppendLine();
            message.AppendFormat("{0}: {1}", e.GetType().ToString(), e.Message);
            message.AppendLine();
            message.AppendFormat("{0}", e.StackTrace);
            message.AppendLine();

            EventLog.WriteEntry(EngineSettings.GetEventlogSource(), message.ToString(), EventLogEntryType.Error);

            return 1;
        }
    }
}
