/*
 * An exception type with an empty and a message constructor, both passing straight to Exception.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    public class RetrievalRateLimitExceededException : Exception
    {
        public RetrievalRateLimitExceededException()
        {
        }

        public RetrievalRateLimitExceededException(string message)
            : base(message)
        {
        }
    }
}
