using System;
using System.Security.Cryptography;
using System.Text;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The machine identifier reported for product <typeparamref name="T"/>:
    /// F() is a hash of the machine name and the product type, the same on every run.
    /// </summary>
    public static class aaN<T>
    {
        public static string F()
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + typeof(T).FullName));
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }
    }
}
