using System;
using System.Threading;

namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>Hands exceptions no thread caught to a handler of the WinForms thread-exception form.</summary>
    public static class ThreadErrorRegistrar
    {
        public static void Register(ThreadExceptionEventHandler handler)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                Exception exception = args.ExceptionObject as Exception
                    ?? new Exception(Convert.ToString(args.ExceptionObject));
                handler(sender, new ThreadExceptionEventArgs(exception));
            };
        }
    }
}
