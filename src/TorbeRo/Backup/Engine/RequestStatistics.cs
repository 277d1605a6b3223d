namespace TorbeRo.Backup.Engine
{
    /// <summary>Request statistics of one kind of request (see <see cref="RequestTiming"/>).</summary>
    public class RequestStatistics
    {
        public string Name;

        private readonly int count;
        private readonly double totalSeconds;

        public RequestStatistics(string name, int count, double totalSeconds)
        {
            Name = name;
            this.count = count;
            this.totalSeconds = totalSeconds;
        }

        /// <summary>Number of requests.</summary>
        public int GetCount()
        {
            return count;
        }

        /// <summary>Average duration of a request, in seconds.</summary>
        public double GetAverageSeconds()
        {
            return count == 0 ? 0d : totalSeconds / count;
        }
    }
}
