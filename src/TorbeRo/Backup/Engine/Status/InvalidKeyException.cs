/*
 * An exception with an optional message; it adds no data or behaviour of its own.
 */
using System;

namespace TorbeRo.Backup.Engine.Status
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException()
        {
        }

        public InvalidKeyException(string message)
            : base(message)
        {
        }
    }
}
