/*
 * Starts the worker threads that drain the queue inherited from MultiThreaderBase.
 * StartInvokerPool must run after the items are enqueued, because it sizes the pool by the queue
 * count at that moment. Each thread runs one ThreadInvoker<T> over the given multithreader, and
 * WaitTillAllThreadsComplete joins them.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

using MeldaRix.Services.Threading.Model;

namespace MeldaRix.Services.Threading 
{
    public abstract class MultiThreader<T> : MultiThreaderBase, IMultiThreader<T>
    {
        #region Constructors

        protected MultiThreader(MultiThreaderConfig config) : base(config) { }

        #endregion

        #region Method
        
        public virtual void StartInvokerPool(IMultiThreader<T> multiThreader, ThreadStartPauseOption pauseOption = null)
        {
            ThreadCount = Config.NumberOfThreads;

            // Caps the threads at the number of queued items: 3 items with 8 configured gives 3
            // threads, and an empty queue starts none.
            if (GetThreadQueueCount() < ThreadCount)
                ThreadCount = GetThreadQueueCount();

            ExecutedThreads = new Thread[ThreadCount];
            Invokers = new IThreadInvoker[ThreadCount];

            for (var i = 0; i < ThreadCount; i++)
            {
                Invokers[i] = new ThreadInvoker<T>(multiThreader);
                var thread  = new Thread(Invokers[i].Execute) { Name = string.Format("Thread {0}", i) };
                ExecutedThreads[i] = thread;

                Debug.WriteLine(string.Format("Starting thread {0}.", thread.Name));

                // The pause comes before every thread except the first.
                if (pauseOption != null && i != 0 && pauseOption.PauseInMS > 0)
                    Thread.Sleep(pauseOption.PauseInMS);

                thread.Start();
            }
        }
        
        #endregion
    }
}
