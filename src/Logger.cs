/*
 * Gives engine code one static entry point for logging under many method names, each an
 * expression-bodied forwarder that pairs a fixed level tag with the message and hands both to
 * TordaFenLogger.Write. The class keeps no state and does no filtering of its own, so any
 * threshold or output choice lies behind TordaFenLogger. Each name has the same four overloads: an
 * object message, a format with arguments, and a string or object message with an exception.
 * Renaming or regrouping an alias only changes which tag is written, never the path the text
 * takes.
 */
using System;
using TorbeRo.Backup.Engine;

/// <summary>
/// The engine's log. Every level writes a line to the current log file through
/// <see cref="TordaFenLogger"/>; the prefixed names are the same levels under
/// other names.
/// </summary>
public static class Logger
{
    /// <summary>
    /// Always true, so a guard such as if (Logger.IsTraceEnabled) never skips building the message;
    /// it is a property while the debug check below is a method, and callers must use the matching
    /// syntax.
    /// </summary>
    public static bool IsTraceEnabled => true;

    /// <summary>
    /// Also constant true; turning it into a property would break every caller written as
    /// IsDebugEnabled().
    /// </summary>
    public static bool IsDebugEnabled() => true;

    /// <summary>
    /// Takes a non-string value and turns it into text with Convert.ToString, which gives an empty
    /// string for a null object. A string argument does not land here: C# prefers the exact string
    /// match of the next overload, so Info("done") binds to the format overload with an empty args
    /// array.
    /// </summary>
    public static void Info(object message) => TordaFenLogger.Write("INFO", Convert.ToString(message));
    /// <summary>
    /// Every single-string call of this name ends up here, so the text always goes through
    /// TordaFenLogger.Format even with no arguments; Info("copied {0} files", 3) passes the format
    /// and a one-element array.
    /// </summary>
    public static void Info(string format, params object[] args) => TordaFenLogger.Write("INFO", TordaFenLogger.Format(format, args));
    /// <summary>
    /// Chosen over the format overload when the second argument is typed Exception, because
    /// Exception is a closer match than object; Info("upload failed", ex) hands ex to Write as its
    /// third argument instead of packing it into an args array.
    /// </summary>
    public static void Info(string message, Exception exception) => TordaFenLogger.Write("INFO", message, exception);
    /// <summary>
    /// Used when the message is typed object and an exception follows; the message is turned into
    /// text with Convert.ToString and the exception is passed to Write as given.
    /// </summary>
    public static void Info(object message, Exception exception) => TordaFenLogger.Write("INFO", Convert.ToString(message), exception);

    /// <summary>
    /// DEBUG lines are written whatever IsDebugEnabled returns, since no method here consults
    /// either check.
    /// </summary>
    public static void Debug(object message) => TordaFenLogger.Write("DEBUG", Convert.ToString(message));
    public static void Debug(string format, params object[] args) => TordaFenLogger.Write("DEBUG", TordaFenLogger.Format(format, args));
    public static void Debug(string message, Exception exception) => TordaFenLogger.Write("DEBUG", message, exception);
    public static void Debug(object message, Exception exception) => TordaFenLogger.Write("DEBUG", Convert.ToString(message), exception);

    /// <summary>
    /// ERROR is the tag of this group and of TraceError, TraceErrorWithFormat, LogException,
    /// LogErrorWithReport and LogError; each group carries its own copy of the literal, so changing
    /// one does not change the others.
    /// </summary>
    public static void Error(object message) => TordaFenLogger.Write("ERROR", Convert.ToString(message));
    public static void Error(string format, params object[] args) => TordaFenLogger.Write("ERROR", TordaFenLogger.Format(format, args));
    public static void Error(string message, Exception exception) => TordaFenLogger.Write("ERROR", message, exception);
    public static void Error(object message, Exception exception) => TordaFenLogger.Write("ERROR", Convert.ToString(message), exception);

    /// <summary>
    /// TRACE is also written by Verbose, LogTrace and TraceFormat; nothing in this class gates it
    /// by IsTraceEnabled.
    /// </summary>
    public static void Trace(object message) => TordaFenLogger.Write("TRACE", Convert.ToString(message));
    public static void Trace(string format, params object[] args) => TordaFenLogger.Write("TRACE", TordaFenLogger.Format(format, args));
    public static void Trace(string message, Exception exception) => TordaFenLogger.Write("TRACE", message, exception);
    public static void Trace(object message, Exception exception) => TordaFenLogger.Write("TRACE", Convert.ToString(message), exception);

    /// <summary>
    /// WARN is the tag of this group and of Warning, LogWarning and TraceWarning.
    /// </summary>
    public static void Warn(object message) => TordaFenLogger.Write("WARN", Convert.ToString(message));
    public static void Warn(string format, params object[] args) => TordaFenLogger.Write("WARN", TordaFenLogger.Format(format, args));
    public static void Warn(string message, Exception exception) => TordaFenLogger.Write("WARN", message, exception);
    public static void Warn(object message, Exception exception) => TordaFenLogger.Write("WARN", Convert.ToString(message), exception);

    /// <summary>
    /// Verbose has no tag of its own: it writes TRACE, so its lines look the same as Trace lines in
    /// the output.
    /// </summary>
    public static void Verbose(object message) => TordaFenLogger.Write("TRACE", Convert.ToString(message));
    public static void Verbose(string format, params object[] args) => TordaFenLogger.Write("TRACE", TordaFenLogger.Format(format, args));
    public static void Verbose(string message, Exception exception) => TordaFenLogger.Write("TRACE", message, exception);
    public static void Verbose(object message, Exception exception) => TordaFenLogger.Write("TRACE", Convert.ToString(message), exception);

    /// <summary>
    /// Same WARN tag as Warn; the longer name adds nothing to the line.
    /// </summary>
    public static void Warning(object message) => TordaFenLogger.Write("WARN", Convert.ToString(message));
    public static void Warning(string format, params object[] args) => TordaFenLogger.Write("WARN", TordaFenLogger.Format(format, args));
    public static void Warning(string message, Exception exception) => TordaFenLogger.Write("WARN", message, exception);
    public static void Warning(object message, Exception exception) => TordaFenLogger.Write("WARN", Convert.ToString(message), exception);

    /// <summary>
    /// Another WARN alias with the identical four overloads.
    /// </summary>
    public static void LogWarning(object message) => TordaFenLogger.Write("WARN", Convert.ToString(message));
    public static void LogWarning(string format, params object[] args) => TordaFenLogger.Write("WARN", TordaFenLogger.Format(format, args));
    public static void LogWarning(string message, Exception exception) => TordaFenLogger.Write("WARN", message, exception);
    public static void LogWarning(object message, Exception exception) => TordaFenLogger.Write("WARN", Convert.ToString(message), exception);

    /// <summary>
    /// Despite the Trace prefix this group writes ERROR; in these alias names the prefix does not
    /// pick the level.
    /// </summary>
    public static void TraceError(object message) => TordaFenLogger.Write("ERROR", Convert.ToString(message));
    public static void TraceError(string format, params object[] args) => TordaFenLogger.Write("ERROR", TordaFenLogger.Format(format, args));
    public static void TraceError(string message, Exception exception) => TordaFenLogger.Write("ERROR", message, exception);
    public static void TraceError(object message, Exception exception) => TordaFenLogger.Write("ERROR", Convert.ToString(message), exception);

    /// <summary>
    /// INFO is the tag shared by the most names here: Info, LogMessage, Log, TraceInfo, LogFormat,
    /// TraceInfoFormat, Message, LogInfo and InfoFormat.
    /// </summary>
    public static void LogMessage(object message) => TordaFenLogger.Write("INFO", Convert.ToString(message));
    public static void LogMessage(string format, params object[] args) => TordaFenLogger.Write("INFO", TordaFenLogger.Format(format, args));
    public static void LogMessage(string message, Exception exception) => TordaFenLogger.Write("INFO", message, exception);
    public static void LogMessage(object message, Exception exception) => TordaFenLogger.Write("INFO", Convert.ToString(message), exception);

    /// <summary>
    /// Log("text") with one string argument binds to the format overload, as for Info.
    /// </summary>
    public static void Log(object message) => TordaFenLogger.Write("INFO", Convert.ToString(message));
    public static void Log(string format, params object[] args) => TordaFenLogger.Write("INFO", TordaFenLogger.Format(format, args));
    public static void Log(string message, Exception exception) => TordaFenLogger.Write("INFO", message, exception);
    public static void Log(object message, Exception exception) => TordaFenLogger.Write("INFO", Convert.ToString(message), exception);

    /// <summary>
    /// Writes INFO despite the Trace prefix.
    /// </summary>
    public static void TraceInfo(object message) => TordaFenLogger.Write("INFO", Convert.ToString(message));
    public static void TraceInfo(string format, params object[] args) => TordaFenLogger.Write("INFO", TordaFenLogger.Format(format, args));
    public static void TraceInfo(string message, Exception exception) => TordaFenLogger.Write("INFO", message, exception);
    public static void TraceInfo(object message, Exception exception) => TordaFenLogger.Write("INFO", Convert.ToString(message), exception);

    /// <summary>
    /// NOTICE is written only by this group and is the one tag besides INFO, DEBUG, ERROR, TRACE
    /// and WARN.
    /// </summary>
    public static void Notice(object message) => TordaFenLogger.Write("NOTICE", Convert.ToString(message));
    public static void Notice(string format, params object[] args) => TordaFenLogger.Write("NOTICE", TordaFenLogger.Format(format, args));
    public static void Notice(string message, Exception exception) => TordaFenLogger.Write("NOTICE", message, exception);
    public static void Notice(object message, Exception exception) => TordaFenLogger.Write("NOTICE", Convert.ToString(message), exception);

    /// <summary>
    /// The Format suffix changes nothing: LogFormat has the same four overloads and INFO tag as
    /// Info.
    /// </summary>
    public static void LogFormat(object message) => TordaFenLogger.Write("INFO", Convert.ToString(message));
    public static void LogFormat(string format, params object[] args) => TordaFenLogger.Write("INFO", TordaFenLogger.Format(format, args));
    public static void LogFormat(string message, Exception exception) => TordaFenLogger.Write("INFO", message, exception);
    public static void LogFormat(object message, Exception exception) => TordaFenLogger.Write("INFO", Convert.ToString(message), exception);

    /// <summary>
    /// Another INFO alias; TraceInfo and TraceInfoFormat write identical lines.
    /// </summary>
    public static void TraceInfoFormat(object message) => TordaFenLogger.Write("INFO", Convert.ToString(message));
    public static void TraceInfoFormat(string format, params object[] args) => TordaFenLogger.Write("INFO", TordaFenLogger.Format(format, args));
    public static void TraceInfoFormat(string message, Exception exception) => TordaFenLogger.Write("INFO", message, exception);
    public static void TraceInfoFormat(object message, Exception exception) => TordaFenLogger.Write("INFO", Convert.ToString(message), exception);

    /// <summary>
    /// ERROR alias; its format overload is the same one every name has, not something special to
    /// this name.
    /// </summary>
    public static void TraceErrorWithFormat(object message) => TordaFenLogger.Write("ERROR", Convert.ToString(message));
    public static void TraceErrorWithFormat(string format, params object[] args) => TordaFenLogger.Write("ERROR", TordaFenLogger.Format(format, args));
    public static void TraceErrorWithFormat(string message, Exception exception) => TordaFenLogger.Write("ERROR", message, exception);
    public static void TraceErrorWithFormat(object message, Exception exception) => TordaFenLogger.Write("ERROR", Convert.ToString(message), exception);

    /// <summary>
    /// Message follows the same binding rule as Info: a lone string argument picks the format
    /// overload.
    /// </summary>
    public static void Message(object message) => TordaFenLogger.Write("INFO", Convert.ToString(message));
    public static void Message(string format, params object[] args) => TordaFenLogger.Write("INFO", TordaFenLogger.Format(format, args));
    public static void Message(string message, Exception exception) => TordaFenLogger.Write("INFO", message, exception);
    public static void Message(object message, Exception exception) => TordaFenLogger.Write("INFO", Convert.ToString(message), exception);

    /// <summary>
    /// TRACE alias, the same as Trace and Verbose.
    /// </summary>
    public static void LogTrace(object message) => TordaFenLogger.Write("TRACE", Convert.ToString(message));
    public static void LogTrace(string format, params object[] args) => TordaFenLogger.Write("TRACE", TordaFenLogger.Format(format, args));
    public static void LogTrace(string message, Exception exception) => TordaFenLogger.Write("TRACE", message, exception);
    public static void LogTrace(object message, Exception exception) => TordaFenLogger.Write("TRACE", Convert.ToString(message), exception);

    /// <summary>
    /// INFO alias, interchangeable with Info.
    /// </summary>
    public static void LogInfo(object message) => TordaFenLogger.Write("INFO", Convert.ToString(message));
    public static void LogInfo(string format, params object[] args) => TordaFenLogger.Write("INFO", TordaFenLogger.Format(format, args));
    public static void LogInfo(string message, Exception exception) => TordaFenLogger.Write("INFO", message, exception);
    public static void LogInfo(object message, Exception exception) => TordaFenLogger.Write("INFO", Convert.ToString(message), exception);

    /// <summary>
    /// WARN alias, the fourth name for that level.
    /// </summary>
    public static void TraceWarning(object message) => TordaFenLogger.Write("WARN", Convert.ToString(message));
    public static void TraceWarning(string format, params object[] args) => TordaFenLogger.Write("WARN", TordaFenLogger.Format(format, args));
    public static void TraceWarning(string message, Exception exception) => TordaFenLogger.Write("WARN", message, exception);
    public static void TraceWarning(object message, Exception exception) => TordaFenLogger.Write("WARN", Convert.ToString(message), exception);

    /// <summary>
    /// TRACE alias; the Format suffix again has no effect on the overloads.
    /// </summary>
    public static void TraceFormat(object message) => TordaFenLogger.Write("TRACE", Convert.ToString(message));
    public static void TraceFormat(string format, params object[] args) => TordaFenLogger.Write("TRACE", TordaFenLogger.Format(format, args));
    public static void TraceFormat(string message, Exception exception) => TordaFenLogger.Write("TRACE", message, exception);
    public static void TraceFormat(object message, Exception exception) => TordaFenLogger.Write("TRACE", Convert.ToString(message), exception);

    /// <summary>
    /// ERROR alias; only the two exception overloads hand an exception to Write, the other two pass
    /// the message alone.
    /// </summary>
    public static void LogException(object message) => TordaFenLogger.Write("ERROR", Convert.ToString(message));
    public static void LogException(string format, params object[] args) => TordaFenLogger.Write("ERROR", TordaFenLogger.Format(format, args));
    public static void LogException(string message, Exception exception) => TordaFenLogger.Write("ERROR", message, exception);
    public static void LogException(object message, Exception exception) => TordaFenLogger.Write("ERROR", Convert.ToString(message), exception);

    /// <summary>
    /// Writes the same ERROR line as LogError; nothing in this class passes the message to
    /// ErrorReporter, so no OperationReport is added.
    /// </summary>
    public static void LogErrorWithReport(object message) => TordaFenLogger.Write("ERROR", Convert.ToString(message));
    public static void LogErrorWithReport(string format, params object[] args) => TordaFenLogger.Write("ERROR", TordaFenLogger.Format(format, args));
    public static void LogErrorWithReport(string message, Exception exception) => TordaFenLogger.Write("ERROR", message, exception);
    public static void LogErrorWithReport(object message, Exception exception) => TordaFenLogger.Write("ERROR", Convert.ToString(message), exception);

    /// <summary>
    /// ERROR alias matching Error overload for overload.
    /// </summary>
    public static void LogError(object message) => TordaFenLogger.Write("ERROR", Convert.ToString(message));
    public static void LogError(string format, params object[] args) => TordaFenLogger.Write("ERROR", TordaFenLogger.Format(format, args));
    public static void LogError(string message, Exception exception) => TordaFenLogger.Write("ERROR", message, exception);
    public static void LogError(object message, Exception exception) => TordaFenLogger.Write("ERROR", Convert.ToString(message), exception);

    /// <summary>
    /// Last INFO alias; as with every name, InfoFormat("{0} left", n) reaches TordaFenLogger.Format
    /// with n as the only argument.
    /// </summary>
    public static void InfoFormat(object message) => TordaFenLogger.Write("INFO", Convert.ToString(message));
    public static void InfoFormat(string format, params object[] args) => TordaFenLogger.Write("INFO", TordaFenLogger.Format(format, args));
    public static void InfoFormat(string message, Exception exception) => TordaFenLogger.Write("INFO", message, exception);
    public static void InfoFormat(object message, Exception exception) => TordaFenLogger.Write("INFO", Convert.ToString(message), exception);
}
