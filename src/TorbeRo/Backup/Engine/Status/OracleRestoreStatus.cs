/*
 * Settings of one Oracle restore: its type, set only through Init, a point in time, and optional
 * encryption with a password.
 */
using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>What one Oracle restore does.</summary>
    public class OracleRestoreStatus
    {
        /// <summary>
        /// Until Init runs this reads Restore, the type's 0 value.
        /// </summary>
        public OracleRestoreType RestoreType { get; private set; }

        public DateTime PointInTime { get; set; }

        public bool UseEncryption { get; set; }

        public string Password { get; set; }

        public void Init(OracleRestoreType restoreType)
        {
            RestoreType = restoreType;
        }
    }
}
