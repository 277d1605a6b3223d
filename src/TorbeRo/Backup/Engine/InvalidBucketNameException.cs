/*
 * Plain exception type, built with or without a message; it adds no state of its own.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    public class InvalidBucketNameException : Exception
    {
        public InvalidBucketNameException()
        {
        }

        public InvalidBucketNameException(string message)
            : base(message)
        {
        }
    }
}
