namespace TorbeRo.Backup.Engine
{
    /// <summary>The edition the licence server grants to product <typeparamref name="T"/>.</summary>
    public static class LicenseState<T>
    {
        public static bool IsFreeware()
        {
            string message;
            return LicenseServer.Request("use the freeware edition of " + typeof(T).Name, out message);
        }
    }
}
