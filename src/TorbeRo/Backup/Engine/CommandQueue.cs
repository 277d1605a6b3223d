/*
 * Holds a first-in, first-out queue of commands fed by AddCommands and drained by one background
 * thread. The thread is started on demand and ends when the queue empties. After each command, the
 * shared progress object is passed to the current callback; its counts accumulate across batches.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Runs queued storage commands one after another on a worker thread, reporting progress.</summary>
    public class CommandQueue
    {
        private readonly object sync = new object();
        private readonly Queue<QueuedCommand> queue = new Queue<QueuedCommand>();
        private readonly QueueProgress progress = new QueueProgress();
        private Action<QueueProgress> progressCallback;
        private Thread worker;
        /// <summary>
        /// Set before the worker starts and cleared under the lock once the worker finds the queue
        /// empty, so IsWorking stays true while a dequeued command is still running.
        /// </summary>
        private bool busy;

        public long JobTimestamp { get; private set; }

        public bool IsWorking
        {
            get
            {
                lock (sync)
                {
                    return queue.Count > 0 || busy;
                }
            }
        }

        public void SetJobTimestamp(long timestamp)
        {
            JobTimestamp = timestamp;
        }

        public void SetProgressCallback(Action<QueueProgress> callback)
        {
            progressCallback = callback;
        }

        public void AddCommands(IEnumerable<QueuedCommand> commands)
        {
            lock (sync)
            {
                foreach (QueuedCommand command in commands)
                {
                    queue.Enqueue(command);
                    // TotalCount is never reset, so it counts every command ever added.
                    progress.TotalCount++;
                }

                // A new thread is created only when none exists or the previous one has exited.
                if (worker == null || !worker.IsAlive)
                {
                    busy = true;
                    worker = new Thread(Run) { IsBackground = true, Name = "Command queue" };
                    worker.Start();
                }
            }
        }

        private void Run()
        {
            while (true)
            {
                QueuedCommand command;
                lock (sync)
                {
                    if (queue.Count == 0)
                    {
                        busy = false;
                        return;
                    }

                    command = queue.Dequeue();
                }

                try
                {
                    progress.LastOperation = command.Execute();
                    progress.SucceededCount++;
                }
                catch (Exception ex)
                {
                    progress.LastOperation = ex.Message;
                    progress.FailedCount++;
                }

                // The callback is read once, so a concurrent SetProgressCallback(null) cannot take
                // effect between the null check and the call.
                Action<QueueProgress> callback = progressCallback;
                if (callback != null)
                {
                    callback(progress);
                }
            }
        }
    }
}
