using System;
using System.Collections.Generic;
using System.Threading;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Named mutexes between runs. Mutexes acquired by name (Acquire/B) are kept by this class
    /// until released by name (b) or the process ends.
    /// </summary>
    public static class MutexHelper
    {
        private static readonly Dictionary<string, Mutex> held = new Dictionary<string, Mutex>();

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

        public static bool IsLocked(string name)
        {
            Mutex mutex;
            if (!Mutex.TryOpenExisting(name, out mutex))
            {
                return false;
            }
            mutex.Dispose();
            return true;
        }

        public static bool c(string name)
        {
            return IsLocked(name);
        }

        public static void Acquire(string name)
        {
            lock (held)
            {
                if (held.ContainsKey(name))
                {
                    return;
                }
                var mutex = new Mutex(false, name);
                TryAcquire(mutex, Timeout.Infinite);
                held.Add(name, mutex);
            }
        }

        public static void B(string name)
        {
            Acquire(name);
        }

        /// <summary>Releases a mutex acquired by name.</summary>
        public static void b(string name)
        {
            Mutex mutex;
            lock (held)
            {
                if (!held.TryGetValue(name, out mutex))
                {
                    return;
                }
                held.Remove(name);
            }
            mutex.ReleaseMutex();
            mutex.Dispose();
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
