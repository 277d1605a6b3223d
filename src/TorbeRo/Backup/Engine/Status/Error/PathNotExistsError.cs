/*
 * Error that carries the plan's missing source paths; both constructors keep Paths non-null, and
 * ToString appends them, comma-separated, only when there are any.
 */
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine.Status.Error
{
    /// <summary>Some source paths of the plan were not found; Paths lists them.</summary>
    public class PathNotExistsError : BaseError
    {
        public PathNotExistsError()
        {
            Paths = new List<string>();
        }

        public PathNotExistsError(string message, List<string> paths)
            : base(message)
        {
            // A null list becomes an empty one.
            Paths = paths ?? new List<string>();
        }

        public List<string> Paths { get; set; }

        public override string ToString()
        {
            // With paths "a" and "b" the base text gains " a, b".
            return Paths.Count == 0 ? base.ToString() : base.ToString() + " " + string.Join(", ", Paths);
        }
    }
}
