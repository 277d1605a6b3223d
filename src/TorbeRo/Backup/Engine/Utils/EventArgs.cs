/*
 * Event data carrying one value of type T, set once in the constructor and read through Params.
 */
namespace TorbeRo.Backup.Engine.Utils
{
    /// <summary>Event data carrying one value.</summary>
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T value)
        {
            Params = value;
        }

        public T Params { get; private set; }
    }
}
