/*
 * Generic counterpart of ThreadInvoker, bound to IMultiThreader<T>. It runs the same dequeue,
 * execute, report and dispose loop until the queue returns null. The first failing item ends this
 * worker, and its exception is kept for GetLastException.
 */
using System;
using MeldaRix.Services.Threading.Model;

namespace MeldaRix.Services.Threading 
{
	public class ThreadInvoker<T> : IThreadInvoker
    {
        #region Accessors
        
        private readonly IMultiThreader<T> _multiThreader;
        private Exception _lastException;

        Exception IThreadInvoker.GetLastException()
        {
            return _lastException;
        }
        #endregion

        #region Constructors

        public ThreadInvoker(IMultiThreader<T> multiThreaderBase)
        {
            _multiThreader = multiThreaderBase;
        }
        
        #endregion

        #region IThreadInvoker Methods

        void IThreadInvoker.Execute()
        {
            IThreadQueueItem queueItem;

            while ((queueItem = _multiThreader.DequeueThreadQueueItem()) != null)
            {
                // Reset before each item; because a failure breaks the loop, a non-null value
                // always belongs to the last item this worker ran.
                _lastException = null;
                try
                {
                    queueItem.Execute();
                    _multiThreader.ThreadQueueItemComplete(queueItem);
                }
				catch (System.Threading.ThreadAbortException){throw;}
				catch (Exception ex)
                {
                    _lastException = ex;
                    _multiThreader.ThreadQueueItemException();
                    break;
                }
                finally
                {
                    // This runs on success and on failure, including a rethrown
                    // ThreadAbortException, so every dequeued item is disposed.
                    queueItem.Dispose();
                }
            }
        }

        #endregion
    }
}
