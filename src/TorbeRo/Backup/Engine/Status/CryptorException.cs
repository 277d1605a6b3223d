/*
 * Declares an exception type that only passes an optional message to Exception and carries no
 * extra data.
 */
using System;

namespace TorbeRo.Backup.Engine.Status
{
    public class CryptorException : Exception
    {
        public CryptorException()
        {
        }

        public CryptorException(string message)
            : base(message)
        {
        }
    }
}
