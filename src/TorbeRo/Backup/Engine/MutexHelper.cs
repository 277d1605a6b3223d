using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Named mutexes between runs. The named locks (IsLocked, Acquire/B, b) are lock files in the
    /// settings folder's locks folder, held open with a region lock: Mono does not share named
    /// mutexes between processes, a file lock is seen by every process of the machine. A lock is
    /// kept until released by name (b) or the process ends.
    /// </summary>
    public static class MutexHelper
    {
        private static readonly Dictionary<string, FileStream> held = new Dictionary<string, FileStream>();

        /// <summary>Opens the named mutex, creating it when it does not exist yet.</summary>
        public static Mutex a(string name)
        {
            Mutex mutex;
            if (Mutex.TryOpenExisting(name, out mutex))
            {
                return mutex;
            }
            return new Mutex(false, name);
        }

        /// <summary>True when this or another process holds the named lock.</summary>
        public static bool IsLocked(string name)
        {
            string file = LockFile(name);
            lock (held)
            {
                if (held.ContainsKey(file))
                {
                    return true;
                }
                FileStream stream = TryLock(file);
                if (stream == null)
                {
                    return true;
                }
                stream.Dispose();
                return false;
            }
        }

        /// <summary>Takes the named lock, waiting while another process holds it.</summary>
        public static void Acquire(string name)
        {
            string file = LockFile(name);
            while (true)
            {
                lock (held)
                {
                    if (held.ContainsKey(file))
                    {
                        return;
                    }
                    FileStream stream = TryLock(file);
                    if (stream != null)
                    {
                        held.Add(file, stream);
                        return;
                    }
                }
                Thread.Sleep(100);
            }
        }

        public static void B(string name)
        {
            Acquire(name);
        }

        /// <summary>Releases a lock acquired by name.</summary>
        public static void b(string name)
        {
            string file = LockFile(name);
            lock (held)
            {
                FileStream stream;
                if (held.TryGetValue(file, out stream))
                {
                    held.Remove(file);
                    stream.Dispose();
                }
            }
        }

        private static string LockFile(string name)
        {
            foreach (char invalid in Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':' }))
            {
                name = name.Replace(invalid, '_');
            }
            return Path.Combine(EngineSettings.DefaultSettingsFolder, "locks", name + ".lock");
        }

        /// <summary>The lock file opened and its first byte locked, or null when another process holds it.</summary>
        private static FileStream TryLock(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var stream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                stream.Lock(0, 1);
                return stream;
            }
            catch (IOException)
            {
                stream.Dispose();
                return null;
            }
        }

        public static Mutex Create(string name)
        {
            return new Mutex(false, name);
        }

        public static Mutex CreateGlobalMutex(string name)
        {
            return new Mutex(false, "Global\\" + name);
        }

        /// <summary>Waits up to timeoutMs for the mutex; a mutex abandoned by a dead owner is taken.</summary>
        public static bool TryAcquire(Mutex mutex, int timeoutMs)
        {
            try
            {
                return mutex.WaitOne(timeoutMs);
            }
            catch (AbandonedMutexException)
            {
                return true;
            }
        }

        public static bool TryAcquireMutexOwnership(Mutex mutex, int timeoutMs)
        {
            return TryAcquire(mutex, timeoutMs);
        }
    }
}
