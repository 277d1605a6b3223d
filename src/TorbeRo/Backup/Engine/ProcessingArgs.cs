using System;
using System.Collections.Generic;
using System.Threading;
using TorbeRo.Backup.Engine.Cloud.Operation;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The delete queue of a run: queued items (deletes of old versions) run one after another on
    /// a worker thread. A() tells whether work remains; d() asks it to stop.
    /// </summary>
    public class ProcessingArgs : IDisposable
    {
        private readonly object sync = new object();
        private readonly Queue<BackupItem> queue = new Queue<BackupItem>();
        private Thread worker;
        private bool busy;
        private bool stopped;
        private int count;
        private int deletedCount;

        private EventHandler paused;
        private EventHandler resumed;
        private EventHandler<FileProcessingEventArgs> processing;
        private EventHandler completed;
        private EventHandler<ProgressEventArgs> itemDeleted;
        private EventHandler<DeleteProgressEventArgs> deleteProgress;

        public ProcessingArgs(HistoryDatabase database)
        {
            Database = database;
        }

        /// <summary>Raised at each point where a paused queue waits.</summary>
        public event EventHandler bGg;

        protected HistoryDatabase Database { get; private set; }

        public int DeleteCount
        {
            get { return count; }
        }

        public int DeletedCount
        {
            get { return deletedCount; }
        }

        public int PriorityDeletedCount { get; protected set; }

        public int QueueLength
        {
            get
            {
                lock (sync)
                {
                    return queue.Count;
                }
            }
        }

        public int GetCount()
        {
            return count;
        }

        public int GetQueueLength()
        {
            return QueueLength;
        }

        public void B(EventHandler handler)
        {
            paused += handler;
        }

        public void C(EventHandler handler)
        {
            resumed += handler;
        }

        public void D(EventHandler handler)
        {
            completed += handler;
        }

        public void A(EventHandler<FileProcessingEventArgs> handler)
        {
            processing += handler;
        }

        public void A(EventHandler<ProgressEventArgs> handler)
        {
            itemDeleted += handler;
        }

        public void A(EventHandler<DeleteProgressEventArgs> handler)
        {
            deleteProgress += handler;
        }

        /// <summary>True while items are queued or running.</summary>
        public bool A()
        {
            lock (sync)
            {
                return !stopped && (queue.Count > 0 || busy);
            }
        }

        /// <summary>Stops the queue: queued items are dropped, the running one finishes.</summary>
        public void d()
        {
            lock (sync)
            {
                stopped = true;
                queue.Clear();
                Monitor.PulseAll(sync);
            }
        }

        public void Enqueue(BackupItem item)
        {
            if (item == null)
            {
                return;
            }

            lock (sync)
            {
                if (stopped)
                {
                    return;
                }

                queue.Enqueue(item);
                count++;
                if (worker == null || !worker.IsAlive)
                {
                    busy = true;
                    worker = new Thread(Run) { IsBackground = true, Name = "Delete queue" };
                    worker.Start();
                }
            }
        }

        private void Run()
        {
            while (true)
            {
                BackupItem item;
                lock (sync)
                {
                    if (stopped || queue.Count == 0)
                    {
                        busy = false;
                        break;
                    }

                    item = queue.Dequeue();
                }

                try
                {
                    item.Execute();
                    if (item.Status == OperationStatus.Pending)
                    {
                        item.Complete(OperationStatus.Done);
                    }
                }
                catch (Exception ex)
                {
                    item.Complete(OperationStatus.Failed, ex);
                }

                if (item.Status == OperationStatus.Done)
                {
                    Interlocked.Increment(ref deletedCount);
                    EventHandler<DeleteProgressEventArgs> handler = deleteProgress;
                    if (handler != null)
                    {
                        handler(this, new DeleteProgressEventArgs(item));
                    }
                }
            }
        }

        /// <summary>
        /// Completed is raised here, once, and not each time the worker empties the queue: the
        /// engine forgets its processor on Completed while it still polls it (WaitForTransfer),
        /// and the collecting side may queue more items after the worker has caught up.
        /// </summary>
        public void Dispose()
        {
            d();
            EventHandler handler = completed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
