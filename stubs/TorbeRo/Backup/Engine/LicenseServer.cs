// Stand-in for the licence server: it refuses every request, so no run, edition, feature, space or usage is ever granted.
namespace TorbeRo.Backup.Engine
{
    public static class LicenseServer
    {
        /// <summary>Asks for a licence to do <paramref name="what"/>; always refused, with the reason.</summary>
        public static bool Request(string what, out string message)
        {
            message = string.Format("The licence server refused the request to {0}: no licence is granted.", what);
            return false;
        }

        /// <summary>Licensed storage space, in bytes, for a kind of storage; none is granted.</summary>
        public static long GrantedSpace(string storageKind)
        {
            return 0L;
        }
    }
}
