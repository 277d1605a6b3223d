using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Windows-authentication lookups of the management account: a() the domain
    /// of the current user, A(name) whether the name is the current user (null when the current
    /// user is unknown).
    /// </summary>
    public static class yG
    {
        public static bool? A(string userName)
        {
            string current = Environment.UserName;
            if (string.IsNullOrEmpty(current))
            {
                return null;
            }
            return string.Equals(current, userName, StringComparison.OrdinalIgnoreCase);
        }

        public static string a()
        {
            return Environment.UserDomainName;
        }
    }
}
