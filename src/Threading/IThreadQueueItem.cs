/*
 * A unit of queued work; Shutdown disposes the items it removes before they run.
 */
using System;

namespace MeldaRix.Services.Threading
{
    public interface IThreadQueueItem : IDisposable
    {
        void Execute();
    }
}
