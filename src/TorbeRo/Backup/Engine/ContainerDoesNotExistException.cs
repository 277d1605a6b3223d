/*
 * Exception for a missing storage container, carrying only an optional message.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    public class ContainerDoesNotExistException : Exception
    {
        public ContainerDoesNotExistException()
        {
        }

        public ContainerDoesNotExistException(string message)
            : base(message)
        {
        }
    }
}
