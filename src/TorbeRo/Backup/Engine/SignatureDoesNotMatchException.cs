/*
 * An exception type with an empty and a message constructor, both passing straight to Exception.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    public class SignatureDoesNotMatchException : Exception
    {
        public SignatureDoesNotMatchException()
        {
        }

        public SignatureDoesNotMatchException(string message)
            : base(message)
        {
        }
    }
}
