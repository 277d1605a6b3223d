using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Thrown by queued work when data it needs must first be prepared (e.g. revisions fetched
    /// or metadata rebuilt); the engines prepare once and retry.
    /// </summary>
    public class PreparingRequiredException : Exception
    {
        public PreparingRequiredException(string message)
            : base(message)
        {
        }
    }
}
