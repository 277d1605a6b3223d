/*
 * An exception type for an aborted request, with or without a message.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    public class RequestAbortedException : Exception
    {
        public RequestAbortedException()
        {
        }

        public RequestAbortedException(string message)
            : base(message)
        {
        }
    }
}
