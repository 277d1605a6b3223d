namespace TorbeRo.Backup.Engine
{
    /// <summary>An index entry that carries a state object (e.g. a TimestampState).</summary>
    public class ChecksumStateEntry
    {
        public ChecksumStateEntry(object state)
        {
            State = state;
        }

        public object State { get; set; }

        public object GetState()
        {
            return State;
        }
    }
}
