/*
 * Tracks which target and backup-type pairs are in use so that one pair cannot be acquired twice
 * at the same time; every read and write of the key set happens under one lock.
 */
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Utils;

internal class BackupLockRegistry
{
    private object _syncRoot = new object();
    private Dictionary<string, string> _activeKeys = new Dictionary<string, string>();

    private static string CreateKey(BackupTargetInfo target, BackupType backupType)
    {
        // The key is the target key, an underscore, then the backup type as text, so one target
        // can hold several types at once.
        return string.Concat(target.GetKey(), '_', backupType);
    }

    public bool TryAcquire(BackupTargetInfo target, BackupType backupType)
    {
        string key = CreateKey(target, backupType);
        lock (_syncRoot)
        {
            if (_activeKeys.ContainsKey(key))
            {
                return false;
            }
            _activeKeys.Add(key, null);
            return true;
        }
    }

    public void Release(BackupTargetInfo target, BackupType backupType)
    {
        string key = CreateKey(target, backupType);
        lock (_syncRoot)
        {
            _activeKeys.Remove(key);
        }
    }
}
