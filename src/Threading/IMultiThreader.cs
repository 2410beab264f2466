namespace MeldaRix.Services.Threading
{
    public interface IMultiThreader
    {
        /// <summary>
        /// Returns null when the queue is empty.
        /// </summary>
        IThreadQueueItem DequeueThreadQueueItem();

        void ThreadQueueItemComplete(IThreadQueueItem item);

        void ThreadQueueItemException();
    }
}
