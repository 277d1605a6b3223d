namespace TorbeRo.Backup.Engine
{
    public static class SleepPrevention
    {
        /// <summary>Starts preventing sleep until the returned object is disposed.</summary>
        public static SleepBlocker Start()
        {
            return new SleepBlocker();
        }
    }
}
