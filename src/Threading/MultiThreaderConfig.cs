/*
 * Holds the worker-thread count, which defaults to 10; the setter clamps zero or negative values
 * to 1.
 */
namespace MeldaRix.Services.Threading 
{
    public class MultiThreaderConfig
    {
        #region Accessors

        private int _numberOfThreads = 10;

        public int NumberOfThreads
        {
            get { return _numberOfThreads; }
            set { _numberOfThreads = value > 1 ? value : 1; }
        }

        #endregion
    }
}
