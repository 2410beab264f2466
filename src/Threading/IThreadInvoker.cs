using System;

namespace MeldaRix.Services.Threading
{
    public interface IThreadInvoker
    {
        void Execute();

        /// <summary>
        /// The failure that stopped the invoker, or null when none did.
        /// </summary>
        Exception GetLastException();
    }
}
