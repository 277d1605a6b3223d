namespace TorbeRo.Backup.Engine
{
    public static class uJ
    {
        /// <summary>Starts preventing sleep until the returned object is disposed.</summary>
        public static uj A()
        {
            return new uj();
        }
    }
}
