namespace TorbeRo.Backup.Engine
{
    /// <summary>Request statistics of one kind of request (see <see cref="tm"/>).</summary>
    public class Ua
    {
        public string biM;

        private readonly int count;
        private readonly double totalSeconds;

        public Ua(string name, int count, double totalSeconds)
        {
            biM = name;
            this.count = count;
            this.totalSeconds = totalSeconds;
        }

        /// <summary>Number of requests.</summary>
        public int A()
        {
            return count;
        }

        /// <summary>Average duration of a request, in seconds.</summary>
        public double a()
        {
            return count == 0 ? 0d : totalSeconds / count;
        }
    }
}
