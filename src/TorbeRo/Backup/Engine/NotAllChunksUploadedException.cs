/*
 * An exception that carries only an optional message; its type alone tells a catcher which failure
 * happened.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    public class NotAllChunksUploadedException : Exception
    {
        public NotAllChunksUploadedException()
        {
        }

        public NotAllChunksUploadedException(string message)
            : base(message)
        {
        }
    }
}
