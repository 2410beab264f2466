using System;
using System.Collections.Concurrent;
using System.Threading;

namespace MeldaRix.Services.Threading
{
    /// <summary>
    /// Holds the queue the invokers draw from and the threads a subclass starts to run them.
    /// </summary>
    public abstract class MultiThreaderBase : IMultiThreader
    {
        #region Accessors

        protected readonly object COUNTER_LOCK = new object();

        private readonly ConcurrentQueue<IThreadQueueItem> _threadQueue = new ConcurrentQueue<IThreadQueueItem>();
        private int _failedItemCount;

        protected MultiThreaderConfig Config { get; private set; }
        protected int ThreadCount { get; set; }
        protected Thread[] ExecutedThreads { get; set; }
        protected IThreadInvoker[] Invokers { get; set; }

        #endregion

        #region Constructors

        protected MultiThreaderBase(MultiThreaderConfig config)
        {
            Config = config;
        }

        #endregion

        #region Queue Methods

        public int GetThreadQueueCount()
        {
            return _threadQueue.Count;
        }

        public void EnqueueThreadQueueItem(IThreadQueueItem item)
        {
            _threadQueue.Enqueue(item);
        }

        #endregion

        #region IMultiThreader Methods

        public virtual IThreadQueueItem DequeueThreadQueueItem()
        {
            IThreadQueueItem item;
            return _threadQueue.TryDequeue(out item) ? item : null;
        }

        public virtual void ThreadQueueItemComplete(IThreadQueueItem item)
        {
        }

        public virtual void ThreadQueueItemException()
        {
            Interlocked.Increment(ref _failedItemCount);
        }

        #endregion

        #region Pool Methods

        /// <summary>
        /// Joins every started thread, then throws if any item failed, with the first failure an
        /// invoker kept as the inner exception.
        /// </summary>
        public void WaitTillAllThreadsComplete()
        {
            if (ExecutedThreads != null)
            {
                foreach (var thread in ExecutedThreads)
                    thread.Join();
            }

            if (_failedItemCount == 0)
                return;

            Exception lastException = null;
            if (Invokers != null)
            {
                foreach (var invoker in Invokers)
                {
                    lastException = invoker.GetLastException();
                    if (lastException != null)
                        break;
                }
            }

            throw new Exception(string.Format("{0} queued item(s) failed.", _failedItemCount), lastException);
        }

        /// <summary>
        /// Empties the queue, so idle invokers stop at their next dequeue, and aborts the threads
        /// still running an item.
        /// </summary>
        public void Shutdown()
        {
            IThreadQueueItem item;
            while (_threadQueue.TryDequeue(out item))
                item.Dispose();

            if (ExecutedThreads == null)
                return;

            foreach (var thread in ExecutedThreads)
            {
                if (thread.IsAlive)
                    thread.Abort();
            }
        }

        #endregion
    }
}
